using System;

namespace Jalromex.UI
{
    /// <summary>
    /// The base of all UI messages. A button carries one and, when it fires, the UI
    /// hands it to the destination widget's ReceiveMessage, or without a destination
    /// to the sender's parents in turn until one deals with it.
    /// </summary>
    public class UiEventArgs : EventArgs
    {
        private Widget mDestinationWidget = null;

        internal Widget
        DestinationWidget
        {
            get
            {
                return mDestinationWidget;
            }
        }

        public UiEventArgs
        WithDestinationWidget(Widget destination)
        {
            mDestinationWidget = destination;
            return this;
        }
    }

    /// <summary>
    /// Tells a widget its size or its parent's size changed, so that anchored widgets lay themselves out again.
    /// </summary>
    public class OnResizeEventArgs : UiEventArgs
    {
    }

    /// <summary>
    /// A window that receives this removes itself from the UI.
    /// </summary>
    public class CloseEventArgs : UiEventArgs
    {
    }
}
