using System;
using System.Collections.Generic;
using System.Drawing;

namespace Jalromex.UI
{
    /// <summary>
    /// A window holding TabPanes that share its client area; their tabs sit side by side above it.
    /// Clicking a tab selects its pane, which is drawn on top of the others and alone takes the input.
    /// </summary>
    public class TabWindow : Window
    {
        #region data members
        private List<TabPane> mTabs = new List<TabPane>();
        private int mCurrentTab = -1;
        #endregion

        #region public properties
        public TabPane CurrentTab { get { return mCurrentTab >= 0 ? mTabs[mCurrentTab] : null; } }

        /// <summary>
        /// The index of the selected tab, -1 when there are none.
        /// </summary>
        public int CurrentTabIndex
        {
            get { return mCurrentTab; }
            set
            {
                mCurrentTab = value;
                for (int i = 0; i < mTabs.Count; ++i)
                {
                    mTabs[i].Selected = (i == mCurrentTab);
                }

                // the selected pane is drawn last, over the others
                if (CurrentTab != null)
                {
                    RemoveWidget(CurrentTab);
                    AddWidget(CurrentTab);
                }
            }
        }
        #endregion

        #region constructor
        public TabWindow(UI ui, Widget parent, Rectangle rect)
            : base(ui, parent, rect)
        {
        }
        #endregion

        #region public methods
        /// <summary>
        /// Adds a tab after the others; the first tab added is selected.
        /// </summary>
        public void AddTab(TabPane pane)
        {
            InsertTab(pane, mTabs.Count, mCurrentTab < 0);
        }

        public void InsertTab(TabPane pane, int index, bool select)
        {
            TabPane current = CurrentTab;

            mTabs.Insert(index, pane);
            AddWidget(pane);
            LayoutTabs();

            CurrentTabIndex = select ? index : mTabs.IndexOf(current);
        }

        /// <summary>
        /// Removes all the tabs.
        /// </summary>
        public void Clear()
        {
            foreach (TabPane pane in mTabs)
            {
                RemoveWidget(pane);
            }
            mTabs.Clear();
            mCurrentTab = -1;
        }

        public override void Update()
        {
            LayoutTabs();
            base.Update();
        }

        public override bool HandleInput(Jalromex.Input.KeyboardStateRecorder keys, Jalromex.Input.MouseStateRecorder mouse)
        {
            if (mouse.LButtonJustPressed)
            {
                for (int i = 0; i < mTabs.Count; ++i)
                {
                    Rectangle tab = mTabs[i].TabRectLocal;
                    tab.Offset(mTabs[i].WorldPosition.X, mTabs[i].WorldPosition.Y);
                    if (tab.Contains(mouse.X, mouse.Y))
                    {
                        CurrentTabIndex = i;
                        return true;
                    }
                }
            }

            // the panes under the selected one take no input
            bool[] hidden = new bool[mTabs.Count];
            for (int i = 0; i < mTabs.Count; ++i)
            {
                hidden[i] = mTabs[i].Hidden;
                mTabs[i].Hidden = hidden[i] || !mTabs[i].Selected;
            }
            bool handled = base.HandleInput(keys, mouse);
            for (int i = 0; i < mTabs.Count; ++i)
            {
                mTabs[i].Hidden = hidden[i];
            }

            return handled;
        }
        #endregion

        #region private methods
        /// <summary>
        /// Sets the tabs side by side, in order.
        /// </summary>
        private void LayoutTabs()
        {
            int x = 0;
            foreach (TabPane pane in mTabs)
            {
                pane.TabX = x;
                x += pane.TabWidth;
            }
        }
        #endregion
    }
}
