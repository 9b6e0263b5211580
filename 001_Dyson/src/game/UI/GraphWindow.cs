/*
 * Plots one tuning curve at a time, mapping an attribute from 0 to 1 onto a stat range through a
 * power rule: y = min + x^power * (max - min). A column of buttons on the left selects the curve:
 * each release sends a GraphWindowArgs message that ReceiveMessage turns into mCurrentGraph.
 * GraphRefresh then loads the title, axis range, exponent, labels and colour from Globals for that
 * index. Draw calls GraphRefresh every frame, so changed Globals values appear at once, and then
 * draws the axes, curve, gridlines and labels inside a mask over the area right of the buttons.
 */
using System;
using Tao.OpenGl;
using Jalromex.Core;
using Jalromex.Maths;
using Jalromex.Drawing;
using Jalromex.UI;
using SdlDotNet.Input;
using SdlDotNet.Graphics.Primitives;
using SdlDotNet.Graphics;

using Point = System.Drawing.Point;
using Size = System.Drawing.Size;
using Rectangle = System.Drawing.Rectangle;
using RectangleF = System.Drawing.RectangleF;

namespace Dyson
{
    /// <summary>
    /// Provides a window to display graphs of various statistics
    /// </summary>
    class GraphWindow : Window
    {
        #region Constructor

        /// <summary>
        /// Create a new GraphWindow instance
        /// </summary>
        /// <param name="manager">UI manager that owns the GraphWindow this instance belongs to</param>
        /// <param name="parent">Parent widget of this window</param>
        /// <param name="rect">Rectangle of the window</param>
        public GraphWindow(Jalromex.UI.UI manager, Widget parent, Rectangle rect)
            : base(manager, parent, rect)
        {
            Title = "Graph window - show/hide with F3";

            HasCloseButton = false;
            Resizeable = true;

            // The shared counter gives each button its row and its graph index, so the call order
            // must match the case numbers in GraphRefresh, from 0 for Agent Health to 12 for
            // Asteroid Size.
            int i_ = 0;
            AddGraph(ref i_, "Agent Health");
            AddGraph(ref i_, "Agent Strength");
            AddGraph(ref i_, "Agent Speed");
            AddGraph(ref i_, "Dyson Tree Health");
            AddGraph(ref i_, "Dyson Tree Damage");
            AddGraph(ref i_, "Defense Tree Health");
            AddGraph(ref i_, "Defense Tree Damage");
            AddGraph(ref i_, "Missile Radius");
            AddGraph(ref i_, "Missile Damage");
            AddGraph(ref i_, "Missile Speed");
            AddGraph(ref i_, "Missile Release");
            AddGraph(ref i_, "Send Distance");
            AddGraph(ref i_, "Asteroid Size");

            // mCurrentGraph starts at 0, so the window opens on the Agent Health curve.
            GraphRefresh(mCurrentGraph);
        }

        /// <summary>
        /// Add a button representing a graph onto the side selection bar of the window
        /// </summary>
        /// <param name="i">Index (0..n), incremented with each call</param>
        /// <param name="txt">Button text</param>
        private void AddGraph( ref int i, string txt )
        {
            int ItemHeight = 20;
            Button b = new Button(Manager, Pane, new System.Drawing.Rectangle(0, 0, mButtonWidth, ItemHeight));
            b.Text = txt;
            b.AnchorH = AnchorH.Left;
            b.AnchorV = AnchorV.Top;
            // Buttons stack downward 20 pixels apart; the fifth button (i = 4) sits 80 pixels from
            // the top.
            b.AnchorOffsetTop = (uint)(ItemHeight * i);
            // The message built here is delivered back to this window when the button is released,
            // and ReceiveMessage reads the graph index from it.
            b.OnReleasedMessage = new GraphWindowArgs(i).WithDestinationWidget(this);
            Pane.AddWidget(b);

            i++;
        }

        #endregion

        #region Abstract method overrides

        /// <summary>
        /// Called by the UI system on screen update
        /// </summary>
        public override void Draw()
        {
            base.Draw();

            // Refreshing on every draw picks up any runtime change to the Globals values.
            GraphRefresh(mCurrentGraph);

            // A range whose maximum is below its minimum is drawn flipped, so the larger value is
            // always at the top of the axis.
            bool reverse = YAxisMax < YAxisMin;

            // The plot area excludes the button column on the left.
            System.Drawing.Rectangle rect = Pane.WorldRect;
            rect.Width -= mButtonWidth;
            rect.X += mButtonWidth;

            StartMask(rect);

            // The inner box is inset 20 pixels on the sides and top, and 60 pixels shorter
            // overall, leaving room below it for the X label.
            RectangleF r = new RectangleF(rect.X + 20, rect.Y + 20, rect.Width - 40, rect.Height - 60);
            Game.DrawBox(Game.TextureIndex.UIButton, 8f, r, new ColorF(0.6f, 0.6f, 0.6f, 1f));
            // Flushing draws the batched box before the immediate-mode lines that follow.
            Batcher.Instance.Flush();
            
            // Unbinding the texture makes the lines draw as plain colour.
            Gl.glBindTexture(Gl.GL_TEXTURE_2D, 0);
            Gl.glEnable(Gl.GL_LINE_SMOOTH);
            Gl.glBegin(Gl.GL_LINES);
            Gl.glColor4f(1f, 1f, 1f, 1f);

            // Axes
            Gl.glVertex3f(r.Left + 5, r.Top + 10, 0);
            // The GL_LINES vertices pair up into four segments: a small tick at the top of the Y
            // axis, the Y axis, the X axis and a small tick at its right end.
            Gl.glVertex3f(r.Left + 10, r.Top + 10, 0);
            Gl.glVertex3f(r.Left + 10, r.Top + 10, 0);
            Gl.glVertex3f(r.Left + 10, r.Bottom - 5, 0);
            Gl.glVertex3f(r.Left + 5, r.Bottom - 10, 0);
            Gl.glVertex3f(r.Right - 10, r.Bottom - 10, 0);
            Gl.glVertex3f(r.Right - 10, r.Bottom - 10, 0);
            Gl.glVertex3f(r.Right - 10, r.Bottom - 5, 0);

            Gl.glColor4f(1f, 0.6f, 0.4f, 1f);

            int tick_count = 100;
            // The curve is 100 straight segments over x from 0 to 1, each endpoint raised to
            // PowerRule.
            for (int i = 0; i < tick_count; ++i)
            {
                float first = (float)i / tick_count;
                float firstV = (float)System.Math.Pow(first, PowerRule);

                float second = (float)(i + 1) / tick_count;
                float secondV = (float)System.Math.Pow(second, PowerRule);

                float left = r.X + 10f;
                float width = r.Width - 20f;

                float bottom = r.Bottom - 10f;
                // Height is negative because screen Y grows downward, so larger values are plotted
                // higher.
                float height = -(r.Height - 20f);

                // Flip for reverse graph
                if (reverse)
                {
                    // When flipped, the baseline moves to the top and the direction turns
                    // downward, so v = 0 sits at the top and v = 1 at the bottom.
                    bottom += height;
                    height *= -1f;
                }

                Gl.glColor4f(mColour.R, mColour.G, mColour.B, 1f);
                Gl.glVertex3f(left + first * width, bottom + firstV * height, 0f);
                Gl.glVertex3f(left + second * width, bottom + secondV * height, 0f);

                // After every tenth segment (i = 9, 19, ..., 99), faint lines run across from the
                // Y axis and up from the X axis to the curve point, and the point is labelled.
                if (i % 10 == 9)
                {
                    Gl.glColor4f(mColour.R, mColour.G, mColour.B, 0.3f);

                    Gl.glVertex3f(r.Left + 10, bottom + secondV * height, 0);
                    Gl.glVertex3f(left + second * width, bottom + secondV * height, 0);
                    Gl.glVertex3f(left + second * width, r.Bottom - 10, 0);
                    Gl.glVertex3f(left + second * width, bottom + secondV * height, 0);

                    // The label converts the curve height back to a stat value. With PowerRule 2,
                    // min 0 and max 100, i = 49 gives x = 0.5, v = 0.25 and a label of 25.0.
                    float lbl = YAxisMin + secondV * (YAxisMax - YAxisMin);
                    Game.Font.BatchString(lbl.ToString("0.0"), new Vector3f(left + second * width - 20, bottom + secondV * height - 20, 0), mColour, true, 1f);
                }
            }
            // Ends the single line batch begun before the axes; the text calls in between are only
            // batched and are drawn at the final flush.
            Gl.glEnd();

            float w = Game.Font.GetStringWidth(GraphTitle, 1);
            Game.Font.BatchString(GraphTitle, new Vector3f(r.X + r.Width / 2f - w / 2f, r.Y + 5f, 0f), new ColorF(1f, 1f, 1f, 1f), true, 2f);
            w = Game.Font.GetStringWidth(XLabel, 1);
            Game.Font.BatchString(XLabel, new Vector3f(r.X + r.Width / 2f - w / 2f, r.Bottom + 10f, 0f), new ColorF(1f, 1f, 1f, 1f), true, 2f);
            Game.Font.BatchString(YLabel, new Vector3f(r.X - 15f, r.Y + r.Height / 2f - Game.Font.LineHeight / 2, 0f), new ColorF(1f, 1f, 1f, 1f), true, 2f);

            // Axis labels
            if (reverse)
            {
                // In a flipped graph the minimum label goes at the top and the maximum at the
                // bottom, matching the flipped curve.
                Game.Font.BatchString(YAxisMin.ToString("0.0"), new Vector3f(r.Left - 15, r.Top, 0), new ColorF(1f, 1f, 1f, 1f), true, 1f);
                Game.Font.BatchString(YAxisMax.ToString("0.0"), new Vector3f(r.Left - 15, r.Bottom - 20, 0), new ColorF(1f, 1f, 1f, 1f), true, 1f);
            }
            else
            {
                Game.Font.BatchString(YAxisMax.ToString("0.0"), new Vector3f(r.Left - 15, r.Top, 0), new ColorF(1f, 1f, 1f, 1f), true, 1f);
                Game.Font.BatchString(YAxisMin.ToString("0.0"), new Vector3f(r.Left - 15, r.Bottom - 20, 0), new ColorF(1f, 1f, 1f, 1f), true, 1f);
            }

            // The X range fields are never changed, so these labels always read the 0-to-1
            // attribute range that the curve uses.
            Game.Font.BatchString(XAxisMax.ToString("0.0"), new Vector3f(r.Right - 15, r.Bottom - 5, 0), new ColorF(1f, 1f, 1f, 1f), true, 1f);
            Game.Font.BatchString(XAxisMin.ToString("0.0"), new Vector3f(r.Left + 5, r.Bottom - 5, 0), new ColorF(1f, 1f, 1f, 1f), true, 1f);

            // The batched text is flushed while the mask from StartMask is still active, so it is
            // clipped to the plot area.
            Jalromex.Drawing.Batcher.Instance.Flush();
            EndMask();
        }

        /// <summary>
        /// Every window has to be able to handle one message: OnCommand
        /// </summary>
        /// <param name="SourceWidget">Source widget</param>
        /// <param name="message">Received message</param>
        /// <returns>Result</returns>
        public override bool ReceiveMessage(Widget SourceWidget, UiEventArgs message)
        {
            // Handle graph selection events
            if (message is GraphWindowArgs)
            {
                GraphWindowArgs args = (GraphWindowArgs)message;
                mCurrentGraph = args.Result;
                // Refreshes at once so the fields are current even before the next draw.
                GraphRefresh(mCurrentGraph);
                return true;
            }

            // Pass message on to base Window
            return base.ReceiveMessage(SourceWidget, message);
        }

        #endregion

        #region Private methods and members

        /// <summary>
        /// Refresh the graph information
        /// </summary>
        /// <param name="result">Graph index to switch to</param>
        private void GraphRefresh(int result)
        {
            switch (result)
            {
                case 0:
                // Any unknown index falls back to the Agent Health curve.
                default:
                    GraphTitle = "Agent Health";
                    YAxisMin = Dyson.Globals.Agents.MinHealth;
                    YAxisMax = Dyson.Globals.Agents.MaxHealth;
                    PowerRule = Dyson.Globals.Agents.HealthPower;
                    YLabel = "Health";
                    XLabel = "Energy Attribute";
                    mColour = new ColorF(1f, 0.8f, 0f, 1f);
                    break;
                case 1:
                    GraphTitle = "Agent Strength";
                    YAxisMin = Dyson.Globals.Agents.MinDamage;
                    YAxisMax = Dyson.Globals.Agents.MaxDamage;
                    PowerRule = Dyson.Globals.Agents.DamagePower;
                    YLabel = "Damage";
                    XLabel = "Strength Attribute";
                    mColour = new ColorF(1f, 0.4f, 0.4f, 1f);
                    break;
                case 2:
                    GraphTitle = "Agent Speed";
                    YAxisMin = Dyson.Globals.Agents.MinSpeed;
                    YAxisMax = Dyson.Globals.Agents.MaxSpeed;
                    PowerRule = Dyson.Globals.Agents.SpeedPower;
                    YLabel = "Speed";
                    XLabel = "Speed Attribute";
                    mColour = new ColorF(0.4f, 0.7f, 1f, 1f);
                    break;

                case 3:
                    GraphTitle = "Dyson Tree Health";
                    YAxisMin = Dyson.Globals.Structures.MinHealth;
                    YAxisMax = Dyson.Globals.Structures.MaxHealth;
                    PowerRule = Dyson.Globals.Structures.HealthPower;
                    YLabel = "Health";
                    XLabel = "Energy Attribute";
                    mColour = new ColorF(1f, 0.8f, 0f, 1f);
                    break;
                case 4:
                    // The X axis here is the age fraction TotalAge / MaxTotalAge.
                    GraphTitle = "Dyson Tree Damage Reduction";
                    YAxisMin = Dyson.Globals.Structures.MinDamage;
                    YAxisMax = Dyson.Globals.Structures.MaxDamage;
                    PowerRule = Dyson.Globals.Structures.DamagePower;
                    YLabel = "Damage Multiplier";
                    XLabel = "Age (proportion of maximum age)";
                    mColour = new ColorF(1f, 1f, 1f, 1f);
                    break;

                case 5:
                    GraphTitle = "Defense Tree Health";
                    YAxisMin = Dyson.Globals.StructuresDefense.MinHealth;
                    YAxisMax = Dyson.Globals.StructuresDefense.MaxHealth;
                    // The same Min/Max/HealthPower interpolation that StructureDefense.SetEnergy
                    // uses for defense structure health.
                    PowerRule = Dyson.Globals.StructuresDefense.HealthPower;
                    YLabel = "Health";
                    XLabel = "Energy Attribute";
                    mColour = new ColorF(1f, 0.8f, 0f, 1f);
                    break;
                case 6:
                    GraphTitle = "Defense Tree Damage Reduction";
                    YAxisMin = Dyson.Globals.StructuresDefense.MinDamage;
                    YAxisMax = Dyson.Globals.StructuresDefense.MaxDamage;
                    PowerRule = Dyson.Globals.StructuresDefense.DamagePower;
                    YLabel = "Damage Multiplier";
                    XLabel = "Age (proportion of maximum age)";
                    mColour = new ColorF(1f, 1f, 1f, 1f);
                    break;

                case 7:
                    GraphTitle = "Missile Blast Radius";
                    YAxisMin = Dyson.Globals.Missiles.RadiusMin;
                    YAxisMax = Dyson.Globals.Missiles.RadiusMax;
                    PowerRule = Dyson.Globals.Missiles.RadiusPowerRule;
                    YLabel = "Radius";
                    XLabel = "Energy Attribute";
                    mColour = new ColorF(1f, 0.8f, 0f, 1f);
                    break;
                case 8:
                    GraphTitle = "Missile Damage";
                    YAxisMin = Dyson.Globals.Missiles.DamageMin;
                    YAxisMax = Dyson.Globals.Missiles.DamageMax;
                    PowerRule = Dyson.Globals.Missiles.DamagePowerRule;
                    YLabel = "Damage Inflicted";
                    XLabel = "Strength Attribute";
                    mColour = new ColorF(1f, 0.4f, 0.4f, 1f);
                    break;
                case 9:
                    GraphTitle = "Missile Speed";
                    YAxisMin = Dyson.Globals.Missiles.SpeedMin;
                    YAxisMax = Dyson.Globals.Missiles.SpeedMax;
                    PowerRule = Dyson.Globals.Missiles.SpeedPowerRule;
                    YLabel = "Speed";
                    XLabel = "Speed attribute";
                    mColour = new ColorF(0.4f, 0.7f, 1f, 1f);
                    break;
                case 10:
                    GraphTitle = "Missile Tree Reload Time";
                    YAxisMin = Dyson.Globals.Missiles.ReloadMin;
                    YAxisMax = Dyson.Globals.Missiles.ReloadMax;
                    // Matches the reload time formula in the StructureDefense constructor, driven
                    // by the speed attribute.
                    PowerRule = Dyson.Globals.Missiles.ReloadPowerRule;
                    YLabel = "Reload time (s)";
                    XLabel = "Speed attribute";
                    mColour = new ColorF(0.4f, 0.7f, 1f, 1f);
                    break;

                case 11:
                    GraphTitle = "Asteroid Send Distance";
                    YAxisMin = Dyson.Globals.Asteroids.MinSendDist;
                    YAxisMax = Dyson.Globals.Asteroids.MaxSendDist;
                    PowerRule = Dyson.Globals.Asteroids.SendDistPower;
                    YLabel = "Send distance";
                    XLabel = "Asteroid Radius";
                    mColour = new ColorF(0.75f, 0.75f, 0.75f, 1f);
                    break;
                case 12:
                    GraphTitle = "Asteroid Radius";
                    YAxisMin = Dyson.Globals.Asteroids.MinRadius;
                    YAxisMax = Dyson.Globals.Asteroids.MaxRadius;
                    PowerRule = Dyson.Globals.Asteroids.RadiusPower;
                    YLabel = "Radius";
                    XLabel = "Size";
                    mColour = new ColorF(0.75f, 0.75f, 0.75f, 1f);
                    break;
            }
        }

        /// <summary>
        /// Colour of the curve and of the faint gridlines and their labels.
        /// </summary>
        private ColorF mColour = new ColorF(1f, 1f, 1f, 1f);

        // Axis properties
        private float YAxisMax = 100, YAxisMin;
        /// <summary>
        /// The X axis range, 0 to 1, used only for the axis labels.
        /// </summary>
        private float XAxisMax = 1, XAxisMin;

        // Axis labels
        private string YLabel = "Y Axis";
        private string XLabel = "X Axis";
        private string GraphTitle = "Graph";
        /// <summary>
        /// Exponent applied to x when plotting the curve and computing the gridline labels.
        /// </summary>
        private float PowerRule = 1f;

        // Graph type
        private int mCurrentGraph;

        // Default width of the button
        private int mButtonWidth = 100;

        #endregion
    }
}
