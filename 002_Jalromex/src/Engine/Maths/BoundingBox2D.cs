/*
 * Axis-aligned 2D box stored as two corners, mMin and mMax, from which every corner, side, edge,
 * center and size is computed on request. The vector and four-float constructors sort their inputs
 * into min and max per axis, and the Width, Height and Center setters move both corners so that
 * the center or the size is kept. Containment and overlap tests include the boundary; the Expand
 * methods and Union grow the box, while Intersection shrinks it. The default constructor and a
 * disjoint Intersection give an inverted box whose min lies above its max, which holds no point
 * until something expands it.
 */
using System;
using System.Drawing;

namespace Jalromex.Maths
{
    //The AABB (Axis Aligned Bounding Box) uses left. right, top, and bottom,
    //corresponding to -x, +x, -y, and +y respectively. All the box classes
    //are assumed to be AABB's
    public class BoundingBox2D
    {
        //Methods of creating a new bounding box

        private Vector2f mMin;
        private Vector2f mMax;

        /// <summary>
        /// Min starts above max on both axes, so IsPointInside is false for every point; the first
        /// ExpandByPoint within these bounds collapses the box onto that point, e.g. (3, 4) sets
        /// both min and max to (3, 4).
        /// </summary>
        public BoundingBox2D()
        {
            mMin = new Vector2f(10000000.0f, 1000000.0f);
            mMax = new Vector2f(-1000000.0f, -10000000.0f);
        }

        /// <summary>
        /// Centered spans half of each size either side of the origin, e.g. 10 by 4 gives (-5, -2)
        /// to (5, 2); otherwise it spans the origin to (width, height).
        /// </summary>
        public BoundingBox2D(float width, float height, bool centered)
        {
            if (centered == true)
            {
                mMin = new Vector2f(-width / 2.0f, -height / 2.0f);
                mMax = new Vector2f(width / 2.0f, height / 2.0f);
            }
            else
            {
                mMin = Vector2f.Zero;
                mMax = new Vector2f(width, height);
            }
        }

        //Creation from 2 vectors
        public BoundingBox2D(Vector2f mins, Vector2f maxs)
        {
            //Lazy error checking
            mMin = new Vector2f(Math.Min(mins.X, maxs.X), Math.Min(mins.Y, maxs.Y));
            // Each axis is sorted on its own, so any two opposite corners in either order give the
            // same box.
            mMax = new Vector2f(Math.Max(mins.X, maxs.X), Math.Max(mins.Y, maxs.Y));
        }

        //Creation from 4 points
        public BoundingBox2D(float top, float left, float bottom, float right)
        {
            //Lazy error checking
            mMin = new Vector2f(Math.Min(left, right), Math.Min(top, bottom));
            // Top and bottom set the Y range and left and right the X range, each pair sorted.
            mMax = new Vector2f(Math.Max(left, right), Math.Max(top, bottom));
        }

        //Accessors
        public Vector2f Mins
        {
            get { return mMin; }
            set { mMin = value; }
        }
        public Vector2f Maxs
        {
            get { return mMax; }
            set { mMax = value; }
        }

        //Functions for setting the corners
        public Vector2f TopLeft
        {
            // Top is the max-Y side here, so TopLeft pairs min X with max Y; its setter writes
            // only those two values and leaves min Y and max X in place.
            get { return new Vector2f(mMin.X, mMax.Y); }
            set { mMin.X = value.X; mMax.Y = value.Y; }
        }
        public Vector2f TopRight
        {
            // TopRight is the same corner as Maxs, and BottomLeft the same as Mins.
            get { return mMax; }
            set { mMax = value; }
        }
        public Vector2f BottomRight
        {
            get { return new Vector2f(mMax.X, mMin.Y); }
            set { mMax.X = value.X; mMin.Y = value.Y; }
        }
        public Vector2f BottomLeft
        {
            get { return mMin; }
            set { mMin = value; }
        }

        //Functions for setting the sides
        public float LeftSide
        {
            get { return mMin.X; }
            set { mMin.X = value; }
        }
        public float RightSide
        {
            get { return mMax.X; }
            set { mMax.X = value; }
        }
        public float BottomSide
        {
            get { return mMin.Y; }
            set { mMin.Y = value; }
        }
        public float TopSide
        {
            get { return mMax.Y; }
            set { mMax.Y = value; }
        }

        //Width and height
        public float Width
        {
            get { return mMax.X - mMin.X; }
            set
            {
                // The center is read before either side changes, then each side is placed half the
                // new width from it, e.g. sides 2 and 8 with width 10 become 0 and 10.
                float centerX = Center.X;
                mMin.X = centerX - (value * 0.5f);
                mMax.X = centerX + (value * 0.5f);
            }
        }
        public float Height
        {
            get { return mMax.Y - mMin.Y; }
            set
            {
                float centerY = Center.Y;
                mMin.Y = centerY - (value * 0.5f);
                mMax.Y = centerY + (value * 0.5f);
            }
        }

        //Getting the edges of the AABB, in counterclockwise order
        public Segment2f TopEdge
        {
            // These edges run left to right or bottom to top, while Left and Right below run top
            // to bottom.
            get { return new Segment2f(TopLeft, TopRight); }
        }
        public Segment2f BottomEdge
        {
            get { return new Segment2f(BottomLeft, BottomRight); }
        }
        public Segment2f LeftEdge
        {
            get { return new Segment2f(BottomLeft, TopLeft); }
        }
        public Segment2f RightEdge
        {
            get { return new Segment2f(BottomRight, TopRight); }
        }

        //Get verticies of the bounding box. Returns the vertices in
        //counterclockwise order repeatedly if the index is over 4
        public Vector2f GetVertex(int index)
        {
            // A negative index leaves a negative remainder that matches no case, so Zero is
            // returned; e.g. 5 maps to 1, TopRight, but -1 gives Zero.
            Vector2f ret = Vector2f.Zero;
            index = index % 4;
            switch (index)
            {
                case 0:
                    {
                        ret = TopLeft;
                        break;
                    }
                case 1:
                    {
                        ret = TopRight;
                        break;
                    }
                case 2:
                    {
                        ret = BottomRight;
                        break;
                    }
                case 3:
                    {
                        ret = BottomLeft;
                        break;
                    }
            }
            return ret;
        }
        //Gets all vertices as an array in counter clockwise order
        public Vector2f[] GetVertices()
        {
            Vector2f[] ret = new Vector2f[4];
            ret[0] = TopLeft;
            ret[1] = TopRight;
            ret[2] = BottomRight;
            ret[3] = BottomLeft;
            return ret;
        }

        //Getting points at the center and the middle of the sides
        public Vector2f Center
        {
            get { return Vector2f.Lerp(mMin, mMax, 0.5f); }
            set
            {
                // Both corners shift by the offset from the old center, so the size is kept, e.g.
                // min (0,0), max (4,2) moved to center (10,10) become (8,9) and (12,11).
                Vector2f delta = value - Center;
                mMin += delta;
                mMax += delta;
            }
        }
        public Vector2f CenterTop
        {
            get { return new Vector2f(0.5f * (mMin.X + mMax.X), mMax.Y); }
        }
        public Vector2f CenterBottom
        {
            get { return new Vector2f(0.5f * (mMin.X + mMax.X), mMin.Y); }
        }
        public Vector2f CenterRight
        {
            get { return new Vector2f(mMax.X, 0.5f * (mMin.Y + mMax.Y)); }
        }
        public Vector2f CenterLeft
        {
            get { return new Vector2f(mMin.X, 0.5f * (mMin.Y + mMax.Y)); }
        }

        //Get the segments of the sides of the box. Read only, not read/write
        public Segment2f Top
        {
            get { return new Segment2f(TopLeft, TopRight); }
        }
        public Segment2f Bottom
        {
            get { return new Segment2f(BottomLeft, BottomRight); }
        }
        public Segment2f Left
        {
            get { return new Segment2f(TopLeft, BottomLeft); }
        }
        public Segment2f Right
        {
            get { return new Segment2f(TopRight, BottomRight); }
        }
        public Segment2f DiagonalRight
        {
            get { return new Segment2f(BottomLeft, TopRight); }
        }
        public Segment2f DiagonalLeft
        {
            get { return new Segment2f(BottomRight, TopLeft); }
        }

        //Getting size information for optimization.
        public float Area
        {
            get { return Width * Height; }
        }

        public bool IsPointInside(Vector2f point)
        {
            // Boundary points count as inside; an inverted box contains no point.
            return (point.X <= mMax.X && point.Y <= mMax.Y &&
                point.X >= mMin.X && point.Y >= mMin.Y);
        }

        public bool IsLineCompletelyInside(Segment2f line)
        {
            return (IsPointInside(line.Start) && IsPointInside(line.End));
        }

        //This class is an eXPANDO class
        public void ExpandByPoint(Vector2f point)
        {
            // Each bound moves only toward the point, so a coordinate already inside its range
            // leaves that bound as it was.
            if (!this.IsPointInside(point))
            {
                mMax.X = Math.Max(point.X, mMax.X);
                mMax.Y = Math.Max(point.Y, mMax.Y);
                mMin.X = Math.Min(point.X, mMin.X);
                mMin.Y = Math.Min(point.Y, mMin.Y);
            }
        }

        public void ExpandByLine(Segment2f line)
        {
            if (this.IsLineCompletelyInside(line))
            {
            }
            else
            {
                // Both endpoints are passed on; one already inside changes nothing.
                ExpandByPoint(line.Start);
                ExpandByPoint(line.End);
            }
        }

        public bool IsBoxCompletelyInside(BoundingBox2D box)
        {
            return (this.IsPointInside(box.TopLeft) && this.IsPointInside(box.TopRight) &&
                    this.IsPointInside(box.BottomLeft) && this.IsPointInside(box.BottomRight));
        }

        public void ExpandByBoundingBox(BoundingBox2D box)
        {
            // The other box's min and max corners are enough, since its remaining corners lie
            // within their range.
            ExpandByPoint(box.BottomLeft);
            ExpandByPoint(box.TopRight);
        }

        //Adjusts the size of the bounding box without moving it.
        //Shrinks the box if the fattens are negative.
        public void InflateEdges(float fattenX, float fattenY)
        {
            // The Width and Height setters keep the center, so the box changes equally on both
            // sides; a result below zero clamps to zero, e.g. width 10 with fattenX -14 becomes 0
            // at the old center.
            this.Width = Math.Max(this.Width + fattenX, 0.0f);
            this.Height = Math.Max(this.Height + fattenY, 0.0f);
        }

        //Returns a bounding box that is the intersection of the two bounding boxes.
        public BoundingBox2D Intersection(BoundingBox2D box)
        {
            return Intersection(this, box);
        }
        public static BoundingBox2D Intersection(BoundingBox2D boxA, BoundingBox2D boxB)
        {
            // The overlap on each axis runs from the larger minimum to the smaller maximum.
            Vector2f topRight = new Vector2f(
                Math.Min(boxA.mMax.X, boxB.mMax.X),
                Math.Min(boxA.mMax.Y, boxB.mMax.Y));

            Vector2f bottomLeft = new Vector2f(
                Math.Max(boxA.mMin.X, boxB.mMin.X),
                Math.Max(boxA.mMin.Y, boxB.mMin.Y));

            // The comparison is strict, so boxes that only touch give a zero-width or zero-height
            // box rather than the inverted default one.
            if (bottomLeft.X > topRight.X || bottomLeft.Y > topRight.Y)
                return new BoundingBox2D();
            // Argument order does not matter, since the vector constructor sorts each axis.
            return new BoundingBox2D(topRight, bottomLeft);
        }

        //Returns a bounding box the encapsulates both bounding boxes.
        public BoundingBox2D Union(BoundingBox2D box)
        {
            return Union(this, box);
        }
        public static BoundingBox2D Union(BoundingBox2D boxA, BoundingBox2D boxB)
        {
            // Takes the larger maxima and smaller minima; a default-constructed box as either
            // argument yields the other box, as long as that box lies within the default's
            // starting values.
            Vector2f topRight = new Vector2f(
                Math.Max(boxA.mMax.X, boxB.mMax.X),
                Math.Max(boxA.mMax.Y, boxB.mMax.Y));

            Vector2f bottomLeft = new Vector2f(
                Math.Min(boxA.mMin.X, boxB.mMin.X),
                Math.Min(boxA.mMin.Y, boxB.mMin.Y));

            return new BoundingBox2D(topRight, bottomLeft);
        }

        //Checks if a segment intersects the box to non-slab approach
        public bool Intersects(Segment2f line)
        {
            // An endpoint inside answers at once; otherwise a segment that meets the box must
            // cross one of its four edges, and the crossing point written to intPoint is
            // discarded.
            if (IsPointInside(line.Start) || IsPointInside(line.End))
            {
                return true;
            }
            else
            {
                Vector2f intPoint = Vector2f.Zero;
                if (line.Intersects(TopEdge, ref intPoint) ||
                    line.Intersects(BottomEdge, ref intPoint) ||
                    line.Intersects(LeftEdge, ref intPoint) ||
                    line.Intersects(RightEdge, ref intPoint))
                {
                    return true;
                }
            }
            return false;
        }

        public bool Intersects(BoundingBox2D boxB)
        {
            // Overlap is tested on each axis with inclusive bounds, so boxes that share only an
            // edge or a corner count as intersecting.
            return
                (boxB.mMin.X <= mMax.X && boxB.mMax.X >= mMin.X &&
                boxB.mMin.Y <= mMax.Y && boxB.mMax.Y >= mMin.Y);
        }

        //All converted to integers first
        public Rectangle ToRectangleF()
        {
            // X and Y come from the min corner and each value is truncated toward zero on its own,
            // e.g. min (1.7, 2.2), max (5.1, 4.9) gives x 1, y 2, width 3, height 2.
            return new Rectangle((int)TopLeft.X, (int)BottomLeft.Y,
                                  (int)Width, (int)Height);
        }
        public static BoundingBox2D RectToBox(Rectangle Rect)
        {
            // Rect.Y goes in as top and Rect.Y + Height as bottom; the constructor sorts them, so
            // the box spans Y to Y + Height and X to X + Width.
            return new BoundingBox2D((float)Rect.Y, (float)Rect.X,
                (float)(Rect.Y + Rect.Height), (float)(Rect.X + Rect.Width));
        }
        //Print out bounding box information
        public override string ToString()
        {
            string retval = "Top Left: (" + TopLeft.X + ", " + TopLeft.Y +
                ("), Bottom Right: (" + BottomRight.X) + ", " + BottomRight.Y + ").";
            return retval;
        }
    }
}
