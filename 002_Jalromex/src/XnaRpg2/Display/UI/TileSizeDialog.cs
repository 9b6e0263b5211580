/*
 * A fixed-size window that asks for a new tile width and height for one layer and sends them to
 * the map editor. The constructor adds only the OK button. The caller then sets LayerIndex,
 * CurrentWidth and CurrentHeight, and the first Update builds the title and the two labelled entry
 * fields from them. Pressing OK delivers a message with the layer index and the entered size, then
 * removes the window; the window's own close message removes it without sending.
 */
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

        // The title bar is a line plus 4 px; a text bar is a line plus the pressed-button border
        // on both sides.
        mTitleBarHeight = ui.Font.LineHeight + 4;
        mTextBarHeight = ui.Font.LineHeight + ui.BaseButtonPressedImage.Border * 2;

        int width = 60;
        int height = mTextBarHeight + 8;

        // OK is 60 px wide, centred horizontally and placed 5 px above the bottom edge; releasing
        // it sends a CloseEventArgs to this window.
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
        // The label shows the old value, e.g. "Width (was 32)".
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

    // The caller sets the layer and the sizes after construction: the title and inputs show them from the first update
    public override void Update()
    {
        // The null check makes the inputs get built only once.
        if( mWidthEntryWidget == null )
        {
            Title = string.Format( TitleFormat, LayerIndex );

            // Labels sit at x 10 and the 60 px entries at Width-70, leaving 10 px on the right;
            // the height row sits one text bar plus 10 px below the width row.
            CreatePropertyInput( Manager, ref mWidthNameWidget, ref mWidthEntryWidget, 10, Width - 70, 30,
                "Width", CurrentWidth.ToString() );
            CreatePropertyInput( Manager, ref mHeightNameWidget, ref mHeightEntryWidget, 10, Width - 70, 30 + mTextBarHeight + 10,
                "Height", CurrentHeight.ToString() );
        }
        base.Update();
    }

    protected virtual string TitleFormat { get { return "Size of tiles in tileset of layer {0}"; } }

    /// <summary>
    /// The message OK sends to the MapEditor: layer index and the new System.Drawing.Size
    /// </summary>
    protected virtual MapEditor.MapEditorMessages ResultMessage { get { return MapEditor.MapEditorMessages.TileSizeEdit; } }

    // The entry's number, or the current one if it holds none above zero
    static int EnteredSize( TextEntryWidget entry, int current )
    {
        int size;
        // E.g. "48" gives 48, while "abc", "0" or "-5" keep the current value.
        return int.TryParse( entry.Text, out size ) && size > 0 ? size : current;
    }

    public override bool HandleInput( KeyboardStateRecorder keys, MouseStateRecorder mouse )
    {
        // Input is passed to the base window, but this method always reports it as handled.
        bool activeFocus = base.HandleInput( keys, mouse );

        return true;
    }

    public override bool ReceiveMessage( Widget SourceWidget, UiEventArgs message )
    {
        if( message is CloseEventArgs )
        {
            // from OK (the close box sends it from the window itself)
            if( SourceWidget != this && mWidthEntryWidget != null )
            {
                // The size is read from the entries with fallbacks, e.g. a current size of 32x32
                // with width "48" and an empty height sends the layer index with Size(48,32).
                Manager.DeliverMessage( this, new MapEditorEventArgs( ResultMessage, LayerIndex, new Size(
                    EnteredSize( mWidthEntryWidget, CurrentWidth ), EnteredSize( mHeightEntryWidget, CurrentHeight ) ) ) );
            }
            // Any exception from removal is swallowed, and the close message is reported as
            // handled.
            try { Manager.RemoveWindow( this ); } catch { }
            return true;
        }

        return base.ReceiveMessage( SourceWidget, message );
    }
}
}
