#region Using Statements
using System.Windows.Forms;
using System.Drawing;

using Jalromex.Input;

using Jalromex.Editors;


#endregion
namespace Jalromex.UI
{
public class TileSizeDialog : Window
{
    public int LayerIndex { get { return mLayerIndex; } set { mLayerIndex = value; } }
    public int CurrentWidth { get { return mCurrentWidth; } set { mCurrentWidth = value; } }
    public int CurrentHeight { get { return mCurrentHeight; } set { mCurrentHeight = value; } }
    int mLayerIndex = -1;
    int mCurrentWidth = -1;
    int mCurrentHeight = -1;

    TextWidget mWidthNameWidget = null;
    TextWidget mHeightNameWidget = null;
    TextEntryWidget mWidthEntryWidget = null;
    TextEntryWidget mHeightEntryWidget = null;

    int mTitleBarHeight;
    int mTextBarHeight;

    public TileSizeDialog( UI ui, Widget parent, Rectangle rect )
        : base( ui, parent, rect )
    {
        Resizeable = false;

        Title = string.Format( "Size of tiles in tileset of layer {0}", LayerIndex );

        mTitleBarHeight = ui.Font.LineHeight + 4;
        mTextBarHeight = ui.Font.LineHeight + (int) ui.BaseButtonPressedImage.Border * 2;

        CreatePropertyInput( ui, ref mWidthNameWidget, ref mWidthEntryWidget, 10, rect.Size.Width - 70, 30,
            "Width", CurrentWidth.ToString() );
        CreatePropertyInput( ui, ref mHeightNameWidget, ref mHeightEntryWidget, 10, rect.Size.Width - 70, 30 + mTextBarHeight + 10,
            "Height", CurrentHeight.ToString() );

        int width = 60;
        int height = mTextBarHeight + 8;

        Button okButton = new Button( ui, this,
            new Rectangle( rect.Size.Width / 2 - width / 2, rect.Size.Height - height - 5, width, height ) );
        okButton.OnReleasedMessage = new CloseEventArgs();
        okButton.Name = Name + "Ok";
        okButton.Parent = this;
        okButton.Sticky = false;
        okButton.Text = "OK";
        okButton.Tooltip = "Apply the changes";
        Pane.AddWidget( okButton );
    }

    void CreatePropertyInput( UI ui, ref TextWidget nameWidget, ref TextEntryWidget entryWidget,
        int x1, int x2, int y, string widgetGroupName, string initialValue )
    {
        string tooltip = string.Format( "{0} (was {1})", widgetGroupName, initialValue );

        Rectangle nameRect = new Rectangle( x1, y, 60, mTextBarHeight + 2 );
        nameWidget = new TextWidget( ui, this, nameRect );
        nameWidget.Name = Name + widgetGroupName + "Name";
        nameWidget.Tooltip = tooltip;
        nameWidget.AddString( tooltip );
        Pane.AddWidget( nameWidget );

        Rectangle entryRect = new Rectangle( x2, y, 60, mTextBarHeight + 2 );
        entryWidget = new TextEntryWidget( ui, this, entryRect, false, true, false );
        entryWidget.Name = Name + widgetGroupName + "TextEntry";
        entryWidget.Tooltip = string.Format( "Enter the new value for {0}", widgetGroupName );
        entryWidget.Text = initialValue;
        Pane.AddWidget( entryWidget );
    }

    public override void Update()
    {
        base.Update();
    }

    public override bool HandleInput( KeyboardStateRecorder keys, MouseStateRecorder mouse )
    {
        bool activeFocus = base.HandleInput( keys, mouse );

        return true;
    }

    public override bool ReceiveMessage( Widget SourceWidget, UiEventArgs message )
    {
        if( message is CloseEventArgs )
        {
            try { Manager.RemoveWindow( this ); } catch { }
            return true;
        }

        return base.ReceiveMessage( SourceWidget, message );
    }
}
}
