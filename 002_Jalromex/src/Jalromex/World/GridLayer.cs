/*
 * Keeps one layer of a tile level: a grid of LevelTile objects indexed [x, y], the entities and
 * triggers placed on it, and the tileset used to draw it. Collision queries turn pixel positions
 * into tile indices and test solid-edge flags, and GetTile clamps any index to the grid edge.
 * Update and UpdateCollision enumerate the live entity list, so changes made during them are
 * queued and applied later by ProcessDeferred. Draw masks the target rectangle in the depth
 * buffer, draws tiles through the Batcher or through immediate-mode OpenGL, can overlay solid
 * edges in red, and then draws entities in list order with rising depth. SetSize or Load must run
 * before any tile access, and Draw needs an initialised tileset.
 */
using System;
using System.Collections.Generic;

using Jalromex.Drawing;
using Jalromex.Entities;
using Jalromex.Maths;

namespace Jalromex.World
{
    /// <summary>
    /// The constructor reads the current OpenGL context's extension string, and a layer later owns
    /// display-list and buffer names in that context, so it should be created and drawn while the
    /// same context is current.
    /// </summary>
    public class GridLayer
    {
        /// <summary>
        /// Object holding information about the optimal display method supported
        /// on the hardware we are running on
        /// </summary>
        private struct ListGenerationParameters
        {
            /// <summary>
            /// The Support flags pick the drawing path. SupportVertexArrays sends Draw through the
            /// Batcher. Otherwise DrawInit compiles display lists, or only requests buffer names
            /// when SupportVertexBufferObjects is set, and tiles are drawn in immediate mode each
            /// frame.
            /// </summary>
            public bool SupportDisplayLists;
            public bool SupportVertexArrays;
            public bool SupportVertexBufferObjects;
            /// <summary>
            /// SetAltered clears this flag and DrawInit sets it at its start, so the lists are
            /// rebuilt once per alteration rather than every frame.
            /// </summary>
            public bool Generated;
            /// <summary>
            /// A value of -1 means no list has been allocated yet. DrawInit deletes any other value
            /// before generating a new list, so rebuilding does not leak list names. ListID holds
            /// the compiled tile quads and ListID2 the solid-edge overlay.
            /// </summary>
            public int ListID;
            public int ListID2; // Collision
            /// <summary>
            /// The constructor allocates two slots, only when VBOs are reported, which matches the
            /// count of 2 that DrawInit passes to glGenBuffersARB. Otherwise the array stays null.
            /// </summary>
            public int[] VBOIDs;
        }

        /// <summary>
        /// The owning level, exposed read-only through Level. Load takes its own parent argument
        /// for entity creation instead of using this field.
        /// </summary>
        private Level mLevel;
        /// <summary>
        /// These are counts of tiles, not pixels. Only SetSize, Load and Rotate change them, and
        /// Rotate swaps them.
        /// </summary>
        private int mWidth;
        private int mHeight;
        /// <summary>
        /// This is a struct field, so assignments such as mDisplayList.Generated = false change
        /// this instance's copy in place.
        /// </summary>
        private ListGenerationParameters mDisplayList;

        #region Public Information
        public Level Level
        {
            get
            {
                return mLevel;
            }
        }
        public bool SupportVertexArrays
        {
            get
            {
                return mDisplayList.SupportVertexArrays;
            }
        }

        /// <summary>
        /// Scratch arrays for client-side vertex arrays. SetSize allocates them only when vertex
        /// arrays or VBOs are reported, and they stay null otherwise. There are 12 vertices per
        /// tile and 4 texture coordinates per tile, so a 20x15 grid gets 3600 vertices and 1200
        /// texture coordinates.
        /// </summary>
        public GridLayer.vertex[] mVerts = null;
        /// <summary>
        /// The next free index into mVerts, mTexCoords and mColours, counted in vertices. A
        /// textured quad adds 4 and a collision tile adds 12. Both vertex-array passes reset it to
        /// 0 before filling, and it serves as the vertex count given to glDrawArrays.
        /// </summary>
        private int mQuadCounter = 0;
        public GridLayer.texcoord[] mTexCoords = null;
        public GridLayer.colour[] mColours = null;

        /// <summary>
        /// DrawEntities adds this depth step once per entity, so the entity at list index 3 is
        /// drawn at about layerZ + 0.3 (float addition).
        /// </summary>
        private float mEntityZInterval = 0.1F;
        /// <summary>
        /// A horizontal shear applied to tile rows in DrawVertexArray and to entities in
        /// DrawEntities: screen x gains SlopeFactor times y. With 0.5 and zoom 1, a point at y = 40
        /// moves 20 pixels right.
        /// </summary>
        private float mSlopeFactor = 0.0F;
        public float SlopeFactor
        {
            get
            {
                return mSlopeFactor;
            }
            set
            {
                mSlopeFactor = value;
            }
        }
        #endregion


        /// <summary>
        /// Stays null until SetSize runs, directly or through Load. Every cell holds its own
        /// LevelTile instance; apart from SetSize and Rotate, the code changes tiles through Set or
        /// Load on the existing object rather than replacing it.
        /// </summary>
        private LevelTile[,] mGrid = null;
        /// <summary>
        /// Starts as an empty TileSet; Draw returns early until the tileset reports Initialised.
        /// </summary>
        private TileSet mTileSet = new TileSet();
        /// <summary>
        /// Stored so LoadResources can reload the same tileset. An empty value makes LoadTileset
        /// load "default" instead.
        /// </summary>
        private string mTileSetName = "";
        private List<Trigger> mTriggers = new List<Trigger>(); 
        /// <summary>
        /// List order matters: the lookup methods return the earliest match, DrawEntities draws and
        /// assigns depth in this order, and YSortEntities reorders it.
        /// </summary>
        private List<Entity> mEntities = new List<Entity>();
        /// <summary>
        /// These queues let code running inside Update or UpdateCollision add or remove entities.
        /// Changing mEntities directly during those foreach loops would make the List&lt;T&gt;
        /// enumerator throw InvalidOperationException. ProcessDeferred empties both queues.
        /// </summary>
        private List<Entity> mDeferredAdditions = new List<Entity>();
        private List<Entity> mDeferredDeletions = new List<Entity>();

        /// <summary>
        /// No grid is allocated here, so SetSize or Load must follow before any tile is read. Tile
        /// and collision queries would otherwise hit a null mGrid.
        /// </summary>
        public GridLayer(Level level)
        {
            mLevel = level;
            
            // Setup ListGenerationParameters
            mDisplayList.Generated = false;

            mDisplayList.ListID = -1;
            mDisplayList.ListID2 = -1;
            mDisplayList.SupportVertexBufferObjects = false;
            mDisplayList.SupportVertexArrays = false;
            // Display lists are assumed to be available and are the fallback when vertex arrays
            // are not reported.
            mDisplayList.SupportDisplayLists = true;

            // Check VBO support
            mDisplayList.SupportVertexBufferObjects = Tao.OpenGl.Gl.glGetString(Tao.OpenGl.Gl.GL_EXTENSIONS).Contains("GL_ARB_vertex_buffer_object");

            // Check VA support
            mDisplayList.SupportVertexArrays = Tao.OpenGl.Gl.glGetString(Tao.OpenGl.Gl.GL_EXTENSIONS).Contains("GL_EXT_vertex_array");
            if (mDisplayList.SupportVertexBufferObjects)
            {
                mDisplayList.VBOIDs = new int[2];
            }
        }

        #region Properties
        public int Width
        {
            get
            {
                return mWidth;
            }
        }
        /// <summary>
        /// Layer width in pixels under the current tileset: 40 tiles of 32 pixels give 1280. The
        /// value changes if the tileset is swapped for one with a different tile size.
        /// </summary>
        public int PixelWidth
        {
            get
            {
                return mWidth * TileSet.TileWidth;
            }
        }
        public int Height
        {
            get
            {
                return mHeight;
            }
        }
        public int PixelHeight
        {
            get
            {
                return mHeight * TileSet.TileHeight;
            }
        }

        /// <summary>
        /// Returns the live list, not a copy. A caller that edits it while an Update or Draw loop
        /// is enumerating it hits the same enumeration rule as a direct edit.
        /// </summary>
        public List<Entity> Entities
        {
            get
            {
                return mEntities;
            }
        }
        #endregion

        public void AddTrigger(Trigger trigger)
        {
            mTriggers.Add(trigger);
        }

        public void RemoveTrigger(Trigger trigger)
        {
            mTriggers.Remove(trigger);
        }

        /// <summary>
        /// Appends at once, so it must not be called from inside an entity's Update or
        /// UpdateCollision. A null argument is rejected with a plain Exception.
        /// </summary>
        public void AddEntity(Entity entity)
        {
            if (entity != null)
            {
                mEntities.Add(entity);
            }
            else
            {
                throw new Exception("trying to add null entity");
            }
        }

        /// <summary>
        /// Uses the same null check as AddEntity, but the entity joins mEntities only at the next
        /// ProcessDeferred, after the entities already in the list.
        /// </summary>
        public void AddEntityDeferred(Entity entity)
        {
            if (entity != null)
            {
                mDeferredAdditions.Add(entity);
            }
            else
            {
                throw new Exception("trying to add null entity");
            }
        }

        /// <summary>
        /// OnDeletion runs before removal, whether or not the entity is in this layer's list. A
        /// null argument fails on that call with a NullReferenceException.
        /// </summary>
        public void RemoveEntity(Entity entity)
        {
            entity.OnDeletion();
            mEntities.Remove(entity);
        }

        /// <summary>
        /// There is no null check here, so a queued null fails later when ProcessDeferred calls
        /// OnDeletion on it. An entity queued twice gets OnDeletion twice.
        /// </summary>
        public void RemoveEntityDeferred(Entity entity)
        {
            mDeferredDeletions.Add(entity);
        }

        // An iterator that could count the number of entities at a point
        public Entity GetFirstEntity(int pixX, int pixY)
        {
            // Returns the earliest active entity, in list order, whose Intersects accepts the
            // pixel. Returns null when none does, including when the list is empty.
            foreach (Entity entity in mEntities)
            {
                if (!entity.Active)
                    continue;

                if (entity.Intersects(pixX, pixY))
                    return entity;
            }
            return null;
        }

        /// <summary>
        /// Cycles through the active entities under a point, so repeated calls step through a
        /// stack. With A, B and C all hit, passing B yields C. Passing C yields A, because no hit
        /// follows C and the first hit is returned. If previousEntity is null or not among the
        /// hits, the first hit comes back; with no hits the result is null.
        /// </summary>
        public Entity GetNextEntity(Entity previousEntity, int pixX, int pixY)
        {
            Entity firstIntersect = null;
            bool prevFound = false;
            foreach (Entity entity in mEntities)
            {
                if (!entity.Active)
                    continue;

                if (entity.Intersects(pixX, pixY))
                {
                    if (firstIntersect == null)
                        firstIntersect = entity;
                    if (entity == previousEntity)
                    {
                        prevFound = true;
                    }
                    else
                    {
                        if (prevFound) return entity;
                    }
                }
            }
            return firstIntersect;
        }

        // An iterator that could count the number of entities at a point
        public Entity GetFirstEntity(System.Drawing.Rectangle rect, Entity toIgnore)
        {
            // The same scan as the point version, but it tests overlap with a rectangle and skips
            // toIgnore, so an entity can test its own box without matching itself.
            foreach (Entity entity in mEntities)
            {
                if (!entity.Active)
                    continue;

                if (entity == toIgnore)
                    continue;

                if (entity.Intersects(rect))
                    return entity;
            }
            return null;
        }

        /// <summary>
        /// Always returns a new list, in mEntities order, which is empty when nothing overlaps.
        /// Inactive entities and toIgnore are left out.
        /// </summary>
        public List<Entity> FindAllEntities(System.Drawing.Rectangle rect, Entity toIgnore)
        {
            List<Entity> entities = new List<Entity>();
            foreach (Entity entity in mEntities)
            {
                if (entity.Active)
                {
                    if (entity == toIgnore) continue;
                    if (entity.Intersects(rect))
                    {
                        entities.Add(entity);
                    }
                }
            }
            return entities;
        }

        /// <summary>
        /// Rectangle version of the cycling lookup. toIgnore is excluded before the cycle, so it is
        /// never returned, and passing it as previousEntity just yields the first hit.
        /// </summary>
        public Entity GetNextEntity(Entity previousEntity, System.Drawing.Rectangle rect, Entity toIgnore)
        {
            Entity firstIntersect = null;
            bool prevFound = false;
            foreach (Entity entity in mEntities)
            {
                if (!entity.Active)
                    continue;

                if (entity == toIgnore)
                    continue;

                if (entity.Intersects(rect))
                {
                    if (firstIntersect == null)
                        firstIntersect = entity;
                    if (entity == previousEntity)
                    {
                        prevFound = true;
                    }
                    else
                    {
                        if (prevFound) return entity;
                    }
                }
            }
            return firstIntersect;
        }

        /// <summary>
        /// Orders entities by ascending Position.Y: Compare returns 1 when x lies lower than y,
        /// which places x after y. Entities with smaller y come earlier, so DrawEntities draws
        /// lower entities later and at a higher depth. Null entries sort before all others.
        /// </summary>
        private class YSortEntity : System.Collections.Generic.IComparer<Entity>
        {
            // Compares based on entity y position, greater y's come into lesser indices
            public int Compare(Entity x, Entity y)
            {
                // Identical references are tested first, which also makes two nulls compare equal.
                if (x == y)
                    return 0;
                else if (x == null)
                    return -1;
                else if (y == null)
                    return 1;
                else if (y.Position.Y < x.Position.Y)
                    return 1; // If y is further down the page than x, x has a lesser index
                else if (y.Position.Y > x.Position.Y)
                    return -1;
                else return 0;
            }
        }
        /// <summary>
        /// One comparer instance is shared by every sort.
        /// </summary>
        private YSortEntity mYSortEntity = new YSortEntity();

        /// <summary>
        /// List&lt;T&gt;.Sort is not stable, so entities with equal Y may swap places between
        /// sorts, and their draw order and depth swap with them.
        /// </summary>
        public void YSortEntities()
        {
            mEntities.Sort(mYSortEntity);
        }

        /// <summary>
        /// Builds a fresh grid of new tiles and copies, by value, the area it shares with the old
        /// grid. Going from 10x8 to 12x6, cells with x &lt; 10 and y &lt; 6 keep their contents,
        /// columns 10 and 11 start blank, and rows 6 and 7 are dropped. Entities are neither moved
        /// nor clipped.
        /// </summary>
        public void SetSize(int width, int height)
        {
            // Create Grid
            LevelTile[,] newGrid = new LevelTile[width, height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    newGrid[x, y] = new LevelTile();
                }
            }
            // ? Can we resize
            if (mGrid == null)
            {
                mGrid = newGrid;
            }
            else
            {
                // Copy contents of old to new?
                for (int y = 0; y < height; y++)
                {
                    for (int x = 0; x < width; x++)
                    {
                        // mWidth and mHeight still hold the old size here because they are updated
                        // only after the copy; updating them first would index past the old grid
                        // when it grows.
                        if (x < mWidth && y < mHeight)
                        {
                            newGrid[x, y].Set(mGrid[x, y]);
                        }
                    }
                }
                mGrid = newGrid;
            }

            mWidth = width;
            mHeight = height;

            // Verify that VA and VBO is sized up
            if (mDisplayList.SupportVertexArrays || mDisplayList.SupportVertexBufferObjects)
            {
                // Reallocated on every call, so any vertex data already built is discarded.
                // Vertices and colours get 12 slots per tile for the four-triangle solid overlay,
                // and texture coordinates get 4 for one quad.
                mVerts = new vertex[width * height * 12];
                mTexCoords = new texcoord[width * height * 4];
                mColours = new colour[width * height * 12];
            }
        }

        /// <summary>
        /// Is the tilegrid space at the coordinate solid?
        /// </summary>
        public bool IsSolidWorld(int pixX, int pixY, LevelTile.SolidEdges edgeMask)
        {
            // Integer division truncates toward zero. With 32-pixel tiles, pixels 0 to 31 map to
            // tile 0, and so do -1 to -31. GetTile then clamps out-of-range indices, so points off
            // the map report the nearest edge tile.
            int tileX = pixX / TileSet.TileWidth;
            int tileY = pixY / TileSet.TileHeight;

            return IsSolidTile(tileX, tileY, edgeMask);
        }

        /// <summary>
        /// Is rectangle partially colliding with a solid
        /// </summary>
        public bool IsSolidWorld(System.Drawing.Rectangle collisionRect, LevelTile.SolidEdges edgeMask)
        {
            // WorldToTile returns a rectangle whose Right and Bottom are the last tile indices
            // touched, hence the inclusive loops. With 32-pixel tiles, a box at X=30 of width 10
            // covers tiles 0 and 1. A box at X=0 of width 32 also reaches tile 1, because
            // Rectangle.Right is X + Width.
            System.Drawing.Rectangle gridRect = WorldToTile(collisionRect);
            for (int y = gridRect.Top; y <= gridRect.Bottom; y++)
            {
                for (int x = gridRect.Left; x <= gridRect.Right; x++)
                {
                    if (IsSolidTile(x, y, edgeMask)) return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Converts each pixel edge on its own, so the result spans every tile the box touches.
        /// With 32-pixel tiles, Left 40 and Right 100 give X = 1 and Width = 3 - 1 = 2, so the
        /// result's Right is tile 3.
        /// </summary>
        public System.Drawing.Rectangle WorldToTile(System.Drawing.Rectangle WorldRect)
        {
            System.Drawing.Rectangle gridRect = new System.Drawing.Rectangle();
            gridRect.X = WorldRect.Left / TileSet.TileWidth;
            gridRect.Y = WorldRect.Top / TileSet.TileHeight;
            gridRect.Width = (WorldRect.Right / TileSet.TileWidth) - gridRect.X;
            gridRect.Height = (WorldRect.Bottom / TileSet.TileHeight) - gridRect.Y;
            return gridRect;
        }

        /// <summary>
        /// Every bit in edgeMask must be set on the tile, not just one, so a tile solid only on Top
        /// fails a Top|Left mask. An empty mask always passes. Out-of-range indices test the
        /// clamped edge tile.
        /// </summary>
        public bool IsSolidTile(int x, int y, LevelTile.SolidEdges edgeMask)
        {
            return (GetTile(x, y).mSolid & edgeMask) == edgeMask;
        }

        /// <summary>
        /// Test the solid tile grid space
        /// </summary>
        /// <param name="x"></param>
        /// <param name="ystart">inclusive</param>
        /// <param name="yend">inclusive</param>
        /// <returns></returns>
        public int TestCollisionLineV(int x, int ystart, int yend, Jalromex.World.LevelTile.SolidEdges edgeMask)
        {
            // Steps down one pixel at a time, so cost grows with the span. Returns the first solid
            // pixel row, or yend when none is found. It also returns yend when only yend is solid,
            // or when ystart > yend leaves the loop empty.
            for (int y = ystart; y <= yend; y++)
            {
                if (IsSolidWorld(x, y, edgeMask)) return y;
            }
            return  yend;
        }
        /// <summary>
        /// Test the solid tile grid space
        /// </summary>
        /// <param name="y"></param>
        /// <param name="xstart">inclusive</param>
        /// <param name="xend">inclusive</param>
        /// <returns></returns>
        public int TestCollisionLineH(int y, int xstart, int xend, Jalromex.World.LevelTile.SolidEdges edgeMask)
        {
            // Horizontal counterpart of TestCollisionLineV: scans x from xstart to xend and
            // returns the same way.
            for (int x = xstart; x <= xend; x++)
            {
                if (IsSolidWorld(x, y, edgeMask)) return x;
            }
            return xend;
        }

        /// <summary>
        /// The float-to-int cast truncates toward zero, so worldX = -10 with 32-pixel tiles gives
        /// column 0. GetTile clamps anything further out.
        /// </summary>
        public LevelTile GetTileAtWorld(float worldX, float worldY)
        {
            int gridX = (int)(worldX / (float)TileSet.TileWidth);
            int gridY = (int)(worldY / (float)TileSet.TileHeight);

            return GetTile(gridX, gridY);
        }

        /// <summary>
        /// The result is not clamped and may lie outside the grid, so anything indexing tiles with
        /// it should go through GetTile.
        /// </summary>
        public Vector2i WorldToTile(float worldX, float worldY)
        {
            int gridX = (int)(worldX / (float)TileSet.TileWidth);
            int gridY = (int)(worldY / (float)TileSet.TileHeight);

            return new Vector2i( gridX, gridY);
        }

        public Vector2i WorldToTile(Vector2f worldPos)
        {
            return WorldToTile( worldPos.X, worldPos.Y );
        }

        public LevelTile GetTile(Vector2i gridPoint)
        {
            return GetTile(gridPoint.X, gridPoint.Y);
        }

        /// <summary>
        /// Clamps each index on its own to the nearest valid cell, so (-3, 50) on a 20x10 grid
        /// returns tile (0, 9). The grid must be at least 1x1: before SetSize mGrid is null, and
        /// with zero width the clamp yields -1.
        /// </summary>
        public LevelTile GetTile(int gridX, int gridY)
        {
            if (gridX < 0) gridX = 0;
            if (gridY < 0) gridY = 0;
            if (gridX >= mWidth) gridX = mWidth - 1;
            if (gridY >= mHeight) gridY = mHeight - 1;
            
            return mGrid[gridX, gridY];
        }

        /// <summary>
        /// point is in pixels, not tiles, and is divided by the tile size here. The cast truncates
        /// toward zero, so with 32-pixel tiles X = -10 becomes column 0 and counts as inside, while
        /// X = -40 becomes -1 and counts as outside.
        /// </summary>
        public bool IsOutOfBounds(Vector2i point)
        {
            int gridX = (int)(point.X / (float)TileSet.TileWidth);
            int gridY = (int)(point.Y / (float)TileSet.TileHeight);

            if(gridX < 0)
                return true;
            if(gridY < 0)
                return true;
            if (gridX >= mWidth)
                return true;
            if (gridY >= mHeight)
                return true;

            return false;
        }

        // Rotate along the y axis from top left of tile grid
        public void Rotate(bool counterClockwise)
        {
            // The new array swaps the dimensions. Here y runs over old columns and x over old
            // rows. Clockwise, old cell (c, r) moves to (Height-1-r, c), so old (2, 0) of a 3x2
            // grid lands at (1, 2) of the new 2x3 grid. Counter-clockwise it moves to (r,
            // Width-1-c), so old (2, 0) lands at (0, 0). Width and Height still report the old
            // size inside the loop.
            LevelTile[,] newGrid = new LevelTile[Height, Width];
            for (int y = 0; y < Width; y++)
            {
                for (int x = 0; x < Height; x++)
                {
                    if (!counterClockwise)
                    {
                        int k = (Height - 1);
                        newGrid[k - x, y] = new LevelTile();
                        newGrid[k - x, y].Set(mGrid[y, x]);
                        // Each tile's own quarter-turn count follows the grid and stays in 0..3: 3
                        // + 1 wraps to 0 and 0 - 1 wraps to 3.
                        newGrid[k - x, y].mRotation++;
                        if (newGrid[k - x, y].mRotation > 3)
                            newGrid[k - x, y].mRotation -= 4;
                    }
                    else
                    {
                        int k = (Width - 1);
                        newGrid[x, k - y] = new LevelTile();
                        newGrid[x, k - y].Set(mGrid[y, x]);
                        newGrid[x, k - y].mRotation--;
                        if (newGrid[x, k - y].mRotation < 0)
                            newGrid[x, k - y].mRotation += 4;
                    }
                }
            }
            mGrid = newGrid;
            // The sizes swap only after the loop, which is what keeps Width and Height valid
            // during it. Entities and triggers are not moved.
            int t = Width;
            mWidth = Height;
            mHeight = t;
        }

        /// <summary>
        /// Mirrors columns in place by swapping tile values; here y is the column index and x the
        /// row. Only pairs with c &gt;= y are handled, so each pair swaps once: with width 5 the
        /// pairs are (0, 4), (1, 3) and (2, 2). One scratch tile serves every swap because Set
        /// copies values.
        /// </summary>
        public void FlipX()
        {
            LevelTile temp = new LevelTile();
            for (int y = 0; y < Width; y++)
            {
                for (int x = 0; x < Height; x++)
                {
                    int c = Width - 1 - y;
                    if (c < y) continue; // at center or at other side

                    temp.Set(mGrid[c, x]);
                    mGrid[c, x].Set(mGrid[y, x]);
                    mGrid[y, x].Set(temp);

                    // Which flag is toggled depends on rotation parity. Odd mRotation toggles
                    // mFlipY and even toggles mFlipX, because a quarter turn swaps which tile axis
                    // lies horizontal.
                    if (mGrid[c, x].mRotation % 2 == 1)
                    {
                        mGrid[c, x].mFlipY = !mGrid[c, x].mFlipY;
                    }
                    else
                    {
                        mGrid[c, x].mFlipX = !mGrid[c, x].mFlipX;
                    }
                    // When the width is odd, the middle column swaps with itself and must be
                    // toggled only once, so this second toggle is skipped.
                    if (c != y)
                    {
                        if (mGrid[y, x].mRotation % 2 == 1)
                        {
                            mGrid[y, x].mFlipY = !mGrid[y, x].mFlipY;
                        }
                        else
                        {
                            mGrid[y, x].mFlipX = !mGrid[y, x].mFlipX;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Row counterpart of FlipX: x is the row index and c its mirror row. Odd rotations toggle
        /// mFlipX and even ones mFlipY, and the middle row of an odd height is toggled once.
        /// </summary>
        public void FlipY()
        {
            LevelTile temp = new LevelTile();
            for (int y = 0; y < Width; y++)
            {
                for (int x = 0; x < Height; x++)
                {
                    int c = Height - 1 - x;
                    if (c < x) continue; // at center or at other side

                    temp.Set(mGrid[y, c]);
                    mGrid[y, c].Set(mGrid[y, x]);
                    mGrid[y, x].Set(temp);

                    if (mGrid[y, c].mRotation % 2 == 1)
                    {
                        mGrid[y, c].mFlipX = !mGrid[y, c].mFlipX;
                    }
                    else
                    {
                        mGrid[y, c].mFlipY = !mGrid[y, c].mFlipY;
                    }
                    if (c != x)
                    {
                        if (mGrid[y, x].mRotation % 2 == 1)
                        {
                            mGrid[y, x].mFlipX = !mGrid[y, x].mFlipX;
                        }
                        else
                        {
                            mGrid[y, x].mFlipY = !mGrid[y, x].mFlipY;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Set that this layer has had its tile or entity layout altered
        /// </summary>
        public void SetAltered()
        {
            // Only the display-list path reads this flag. With vertex arrays, Draw rebuilds its
            // batch every frame and ignores it.
            mDisplayList.Generated = false;
        }

        /// <summary>
        /// Load/init tileset
        /// </summary>
        /// <param name="filename"></param>
        public void LoadTileset(string filename)
        {
            // Always creates a new TileSet, so any references to the old one held elsewhere keep
            // pointing at it. The name is stored first so LoadResources can repeat the same load.
            mTileSetName = filename;
            mTileSet = new TileSet();
            if (mTileSetName != "")
            {
                mTileSet.Load(mTileSetName);
            }
            else
            {
                mTileSet.Load("default");
            }
        }

        /// <summary>
        /// Load resources that may involve using video memory
        /// </summary>
        public void LoadResources()
        {
            // Rebuilds the tileset from scratch using the stored name, which Load and the TileSet
            // setter keep current.
            LoadTileset( mTileSetName );
        }

        public TileSet TileSet
        {
            get
            {
                return mTileSet;
            }
            set
            {
                // Records the new set's file name through OnTileSetUpdated, so LoadResources
                // reloads the new set.
                mTileSet = value;

                OnTileSetUpdated();
            }
        }

        public void OnTileSetUpdated()
        {
            // The name comes from the tileset's texture name, the same call Save uses for the
            // tileset attribute.
            mTileSetName = TileSet.GetFilenameFromTexturename(true);
        }

        #region XML loading/saving

        /// <summary>
        /// Reads the size and tileset name, sizes the grid, then fills tiles in row-major order: x
        /// wraps to 0 and y advances on reaching the width, so with width 3 the fourth tile element
        /// goes to (0, 1). More tile elements than width times height run past the grid and throw.
        /// GetElementsByTagName matches nested elements at any depth.
        /// </summary>
        public void Load(System.Xml.XmlElement LayerNode, Level parent)
        {
            mWidth = int.Parse(LayerNode.GetAttribute("width"));
            mHeight = int.Parse(LayerNode.GetAttribute("height"));

            mTileSetName = LayerNode.GetAttribute("tileset");
            SetSize(mWidth, mHeight);

            int x = 0;
            int y = 0;
            System.Xml.XmlNodeList TileList = LayerNode.GetElementsByTagName("tile");
            foreach (System.Xml.XmlElement TileNode in TileList)
            {
                if (x == mWidth)
                {
                    y++;
                    x = 0;
                }
                mGrid[x, y].Load(TileNode);
                x++;
            }

            // Entities;

            string str;
            int eid;
            int ex, ey;
            bool eon;
            int etype;
            Entity newentity;

            // Entities are created only when a parent Level is given, so a null parent loads tiles
            // alone. A missing or malformed attribute makes int.Parse or bool.Parse throw. New
            // entities go straight into mEntities after any already present, and null results from
            // CreateEntitySetId are dropped.
            if (parent != null)
            {
                TileList = LayerNode.GetElementsByTagName("entity");
                foreach (System.Xml.XmlElement TileNode in TileList)
                {
                    str = TileNode.GetAttribute("id");
                    eid = int.Parse(str);

                    str = TileNode.GetAttribute("x");
                    ex = int.Parse(str);
                    str = TileNode.GetAttribute("y");
                    ey = int.Parse(str);

                    str = TileNode.GetAttribute("on");
                    eon = bool.Parse(str);

                    str = TileNode.GetAttribute("type");
                    etype = int.Parse(str);

                    {
                        newentity = parent.CreateEntitySetId(etype, eid, ex, ey, eon, this);
                        if (newentity != null)
                        {
                            mEntities.Add(newentity);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Writes tiles in the same row-major order Load reads them, then each entity, and appends
        /// the finished layer element to LayersNode only at the end. The tileset attribute comes
        /// from the current tileset, not from mTileSetName.
        /// </summary>
        public void Save(System.Xml.XmlDocument xd, System.Xml.XmlElement LayersNode)
        {
            System.Xml.XmlElement LayerNode = xd.CreateElement("layer");

            System.Xml.XmlAttribute WidthNode = xd.CreateAttribute("width");
            WidthNode.Value = mWidth.ToString();
            LayerNode.Attributes.Append(WidthNode);

            System.Xml.XmlAttribute HeightNode = xd.CreateAttribute("height");
            HeightNode.Value = mHeight.ToString();
            LayerNode.Attributes.Append(HeightNode);

            System.Xml.XmlAttribute TfilenameNode = xd.CreateAttribute("tileset");
            TfilenameNode.Value = mTileSet.GetFilenameFromTexturename(true);
            LayerNode.Attributes.Append(TfilenameNode);

            for (int y = 0; y < mHeight; y++)
            {
                for (int x = 0; x < mWidth; x++)
                {
                    mGrid[x,y].Save( xd, LayerNode );
                }
            }

            foreach (Entity entity in mEntities)
            {
                entity.Save(xd, LayerNode);
            }

            LayersNode.AppendChild(LayerNode);
        }
        #endregion

        #region Drawing

        /// <summary>
        /// DrawImmediate calls this between glBegin(GL_QUADS) and glEnd with zoom 1, because the
        /// caller has already scaled the matrix. Indices below 1 are skipped. The source rectangle
        /// comes from the tileSet argument, but the quad is emitted through mTileSet's sprite using
        /// the tile's own colour.
        /// </summary>
        public void DrawTile(SdlDotNet.Graphics.Surface destinationSurface, int screenPixX, int screenPixY,
            LevelTile tile, TileSet tileSet, float zoom, System.Drawing.Color color)
        {
            int index = tile.mIndex;
            if (index < 1)
                return; // 0 is considered empty/transparent

            System.Drawing.Rectangle tileSourceRect = tileSet.GetTileSourceRect(index);

            // Build destinationrect from tile position, and zoom
            System.Drawing.Rectangle tileDestinationRect = new System.Drawing.Rectangle((int)(screenPixX * zoom), (int)(screenPixY * zoom),
                (int)(tileSet.TileWidth * zoom), (int)(tileSet.TileHeight * zoom));

            mTileSet.Sprite.DrawPrepare(tileSourceRect, tile.mFlipX, tile.mFlipY, tile.mRotation);
            mTileSet.Sprite.DrawQuad(tileDestinationRect, tile.Color );
        }

        /// <summary>
        /// Emits four triangles fanning from the tile centre to each edge, so it must be called
        /// inside glBegin(GL_TRIANGLES), as DrawInit does. The centre vertex is transparent black.
        /// An edge's two outer vertices turn translucent red only when that edge is solid;
        /// otherwise they keep the transparent colour, because glColor4f sets state that later
        /// vertices inherit.
        /// </summary>
        public void DrawImmediateCollisionTile(SdlDotNet.Graphics.Surface destinationSurface, int screenPixX, int screenPixY,
            LevelTile tile, TileSet tileSet, float zoom, System.Drawing.Color color)
        {
            System.Drawing.Rectangle destinationRect = new System.Drawing.Rectangle((int)(screenPixX * zoom), (int)(screenPixY * zoom),
                (int)(tileSet.TileWidth * zoom), (int)(tileSet.TileHeight * zoom));

            // Interpolating from the transparent centre to a red edge gives a gradient that fades
            // toward the middle of the tile.
            Tao.OpenGl.Gl.glColor4f(0.0F, 0.0F, 0.0F, 0.0F);
            Tao.OpenGl.Gl.glVertex3i((destinationRect.Left + (destinationRect.Width / 2)), destinationRect.Top + (destinationRect.Height / 2), 0);
            if ((tile.mSolid & LevelTile.SolidEdges.Top) != 0)
                Tao.OpenGl.Gl.glColor4f(1.0F, 0.0F, 0.0F, 0.75F);
            Tao.OpenGl.Gl.glVertex3i(destinationRect.Left, destinationRect.Top, 0);
            Tao.OpenGl.Gl.glVertex3i(destinationRect.Right, destinationRect.Top, 0);

            Tao.OpenGl.Gl.glColor4f(0.0F, 0.0F, 0.0F, 0.0F);
            Tao.OpenGl.Gl.glVertex3i((destinationRect.Left + (destinationRect.Width / 2)), destinationRect.Top + (destinationRect.Height / 2), 0);
            if ((tile.mSolid & LevelTile.SolidEdges.Right) != 0)
                Tao.OpenGl.Gl.glColor4f(1.0F, 0.0F, 0.0F, 0.75F);
            Tao.OpenGl.Gl.glVertex3i(destinationRect.Right, destinationRect.Top, 0);
            Tao.OpenGl.Gl.glVertex3i(destinationRect.Right, destinationRect.Bottom, 0);

            Tao.OpenGl.Gl.glColor4f(0.0F, 0.0F, 0.0F, 0.0F);
            Tao.OpenGl.Gl.glVertex3i((destinationRect.Left + (destinationRect.Width / 2)), destinationRect.Top + (destinationRect.Height / 2), 0);
            if ((tile.mSolid & LevelTile.SolidEdges.Bottom) != 0)
                Tao.OpenGl.Gl.glColor4f(1.0F, 0.0F, 0.0F, 0.75F);
            Tao.OpenGl.Gl.glVertex3i(destinationRect.Right, destinationRect.Bottom, 0);
            Tao.OpenGl.Gl.glVertex3i(destinationRect.Left, destinationRect.Bottom, 0);

            Tao.OpenGl.Gl.glColor4f(0.0F, 0.0F, 0.0F, 0.0F);
            Tao.OpenGl.Gl.glVertex3i((destinationRect.Left + (destinationRect.Width / 2)), destinationRect.Top + (destinationRect.Height / 2), 0);
            if ((tile.mSolid & LevelTile.SolidEdges.Left) != 0)
                Tao.OpenGl.Gl.glColor4f(1.0F, 0.0F, 0.0F, 0.75F);
            Tao.OpenGl.Gl.glVertex3i(destinationRect.Left, destinationRect.Bottom, 0);
            Tao.OpenGl.Gl.glVertex3i(destinationRect.Left, destinationRect.Top, 0);
        }

        /// <summary>
        /// Only negative indices are skipped here, so index 0 is passed to the Batcher. The
        /// destination origin already arrives in zoomed screen pixels from DrawVertexArray, so only
        /// width and height are scaled here, and zoom is also handed to Blit.
        /// </summary>
        public void DrawTileBatcher(SdlDotNet.Graphics.Surface destinationSurface, int screenPixX, int screenPixY,
            float layerZ,  LevelTile tile, TileSet tileSet, float zoom, System.Drawing.Color color)
        {
            int index = tile.mIndex;
            if (index < 0)
                return; // 0 is considered empty/transparent

            System.Drawing.Rectangle tileSourceRect = tileSet.GetTileSourceRect(index);

            // Build destinationrect from tile position, and zoom
            System.Drawing.Rectangle tileDestinationRect = new System.Drawing.Rectangle(
                screenPixX, screenPixY,
                (int)(tileSet.TileWidth * zoom), (int)(tileSet.TileHeight * zoom));

            System.Drawing.Color blendColor = tile.Color;

            Batcher.Instance.Blit(
                mTileSet.TextureHandle,
                tileSourceRect,
                tileDestinationRect,
                layerZ,
                blendColor,
                zoom,
                tile.mFlipX, tile.mFlipY,
                tile.mRotation);
        }

        /// <summary>
        /// Fills one textured quad at mQuadCounter and then advances it by 4. The quad gets four
        /// texture corners from the sprite's DrawPrepare, four vertices at depth 0 going top-left,
        /// top-right, bottom-right, bottom-left, and one colour copied to all four. It needs the
        /// arrays from SetSize and at most one call per tile between resets.
        /// </summary>
        public void DrawTileVertexArray(SdlDotNet.Graphics.Surface destinationSurface, int screenPixX, int screenPixY,
            LevelTile tile, TileSet tileSet, float zoom, System.Drawing.Color color)
        {
            int index = tile.mIndex;
            if (index < 0) return; // 0 is considered empty/transparent

            // Config Source and Destination
            System.Drawing.Rectangle tileSourceRect = tileSet.GetTileSourceRect(index);
            System.Drawing.RectangleF tileDestinationRect = new System.Drawing.RectangleF(
                screenPixX, screenPixY,
                tileSet.TileWidth * zoom, tileSet.TileHeight * zoom);

            // Prepare the rotated and translated texture corners of the quad
            mTileSet.Sprite.DrawPrepare(tileSourceRect, tile.mFlipX, tile.mFlipY, tile.mRotation);

            // Configure TexCoords
            mTexCoords[mQuadCounter].u = mTileSet.Sprite.corners[0].X;
            mTexCoords[mQuadCounter].v = mTileSet.Sprite.corners[0].Y;
            mTexCoords[mQuadCounter + 1].u = mTileSet.Sprite.corners[1].X;
            mTexCoords[mQuadCounter + 1].v = mTileSet.Sprite.corners[1].Y;
            mTexCoords[mQuadCounter + 2].u = mTileSet.Sprite.corners[2].X;
            mTexCoords[mQuadCounter + 2].v = mTileSet.Sprite.corners[2].Y;
            mTexCoords[mQuadCounter + 3].u = mTileSet.Sprite.corners[3].X;
            mTexCoords[mQuadCounter + 3].v = mTileSet.Sprite.corners[3].Y;

            // Configure Verts
            float layerZ = 0.0F;
            mVerts[mQuadCounter].x = tileDestinationRect.Left;
            mVerts[mQuadCounter].y = tileDestinationRect.Top;
            mVerts[mQuadCounter].z = layerZ;
            mVerts[mQuadCounter + 1].x = tileDestinationRect.Right;
            mVerts[mQuadCounter + 1].y = tileDestinationRect.Top;
            mVerts[mQuadCounter + 1].z = layerZ;
            mVerts[mQuadCounter + 2].x = tileDestinationRect.Right;
            mVerts[mQuadCounter + 2].y = tileDestinationRect.Bottom;
            mVerts[mQuadCounter + 2].z = layerZ;
            mVerts[mQuadCounter + 3].x = tileDestinationRect.Left;
            mVerts[mQuadCounter + 3].y = tileDestinationRect.Bottom;
            mVerts[mQuadCounter + 3].z = layerZ;

            System.Drawing.Color blendColor = tile.Color;

            // Set the colors
            mColours[mQuadCounter].r = blendColor.R / 255.0F;
            // Colour bytes are scaled to 0..1, so 128 becomes about 0.502.
            mColours[mQuadCounter].g = blendColor.G / 255.0F;
            mColours[mQuadCounter].b = blendColor.B / 255.0F;
            mColours[mQuadCounter].a = blendColor.A / 255.0F;
            // colour is a struct, so these assignments copy its values.
            mColours[mQuadCounter + 1] = mColours[mQuadCounter];
            mColours[mQuadCounter + 2] = mColours[mQuadCounter];
            mColours[mQuadCounter + 3] = mColours[mQuadCounter];

            // Separate
            mQuadCounter += 4;
        }

        /// <summary>
        /// Writes twelve vertices, four triangles from the tile centre to one edge each, in the
        /// same Top, Right, Bottom, Left order as DrawImmediateCollisionTile. For a 32-pixel tile
        /// at (64, 32) and zoom 1, the centre is (80, 48) and the first triangle is (80, 48), (64,
        /// 32), (96, 32). Vector2i truncates the centre to whole pixels.
        /// </summary>
        public void DrawTileCollisionVertexArray(SdlDotNet.Graphics.Surface destinationSurface, int screenPixX, int screenPixY,
            TileSet tileSet, LevelTile tile, float zoom, System.Drawing.Color color)
        {
            float layerZ = 0.0F;
            int vertCount = 0;

            // Create Boxes
            System.Drawing.RectangleF destinationRect = new System.Drawing.RectangleF(
                screenPixX, screenPixY,
                tileSet.TileWidth * zoom, tileSet.TileHeight * zoom);
            Vector2i vCenter = new Vector2i(
                (int)(destinationRect.Left + (destinationRect.Width / 2.0F)),
                (int)(destinationRect.Top + (destinationRect.Height / 2.0F)));

            // Translucent Alpha radiating red from center because Disabled or Collision for given edge

            float r = color.R / 255.0F;
            float g = color.G / 255.0F;
            float b = color.B / 255.0F;
            float a = color.A / 255.0F;

            LevelTile.SolidEdges testFlag = LevelTile.SolidEdges.Top;

            // Centre vertices are always fully transparent, so each solid edge's colour fades
            // toward the middle.
            mColours[mQuadCounter + vertCount].r = 0.0F; mColours[mQuadCounter + vertCount].b = 0.0F;
            mColours[mQuadCounter + vertCount].g = 0.0F; mColours[mQuadCounter + vertCount].a = 0.0F;
            mVerts[mQuadCounter + vertCount].x = vCenter.X;
            mVerts[mQuadCounter + vertCount].y = vCenter.Y;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;
            // The helper colours the slot that the following lines position, since vertCount has
            // already moved past the centre.
            CollisionVAColourHelper(tile, vertCount, r, g, b, a, testFlag);
            mVerts[mQuadCounter + vertCount].x = destinationRect.Left;
            mVerts[mQuadCounter + vertCount].y = destinationRect.Top;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;
            CollisionVAColourHelper(tile, vertCount, r, g, b, a, testFlag);
            mVerts[mQuadCounter + vertCount].x = destinationRect.Right;
            mVerts[mQuadCounter + vertCount].y = destinationRect.Top;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;

            testFlag = LevelTile.SolidEdges.Right;

            mColours[mQuadCounter + vertCount].r = 0.0F; mColours[mQuadCounter + vertCount].b = 0.0F;
            mColours[mQuadCounter + vertCount].g = 0.0F; mColours[mQuadCounter + vertCount].a = 0.0F;
            mVerts[mQuadCounter + vertCount].x = vCenter.X;
            mVerts[mQuadCounter + vertCount].y = vCenter.Y;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;
            CollisionVAColourHelper(tile, vertCount, r, g, b, a, testFlag);
            mVerts[mQuadCounter + vertCount].x = destinationRect.Right;
            mVerts[mQuadCounter + vertCount].y = destinationRect.Top;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;
            CollisionVAColourHelper(tile, vertCount, r, g, b, a, testFlag);
            mVerts[mQuadCounter + vertCount].x = destinationRect.Right;
            mVerts[mQuadCounter + vertCount].y = destinationRect.Bottom;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;

            testFlag = LevelTile.SolidEdges.Bottom;

            mColours[mQuadCounter + vertCount].r = 0.0F; mColours[mQuadCounter + vertCount].b = 0.0F;
            mColours[mQuadCounter + vertCount].g = 0.0F; mColours[mQuadCounter + vertCount].a = 0.0F;
            mVerts[mQuadCounter + vertCount].x = vCenter.X;
            mVerts[mQuadCounter + vertCount].y = vCenter.Y;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;
            CollisionVAColourHelper(tile, vertCount, r, g, b, a, testFlag);
            mVerts[mQuadCounter + vertCount].x = destinationRect.Right;
            mVerts[mQuadCounter + vertCount].y = destinationRect.Bottom;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;
            CollisionVAColourHelper(tile, vertCount, r, g, b, a, testFlag);
            mVerts[mQuadCounter + vertCount].x = destinationRect.Left;
            mVerts[mQuadCounter + vertCount].y = destinationRect.Bottom;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;

            testFlag = LevelTile.SolidEdges.Left;

            mColours[mQuadCounter + vertCount].r = 0.0F; mColours[mQuadCounter + vertCount].b = 0.0F;
            mColours[mQuadCounter + vertCount].g = 0.0F; mColours[mQuadCounter + vertCount].a = 0.0F;
            mVerts[mQuadCounter + vertCount].x = vCenter.X;
            mVerts[mQuadCounter + vertCount].y = vCenter.Y;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;
            CollisionVAColourHelper(tile, vertCount, r, g, b, a, testFlag);
            mVerts[mQuadCounter + vertCount].x = destinationRect.Left;
            mVerts[mQuadCounter + vertCount].y = destinationRect.Bottom;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;
            CollisionVAColourHelper(tile, vertCount, r, g, b, a, testFlag);
            mVerts[mQuadCounter + vertCount].x = destinationRect.Left;
            mVerts[mQuadCounter + vertCount].y = destinationRect.Top;
            mVerts[mQuadCounter + vertCount].z = layerZ;
            vertCount++;

            // Advances by 12, which the 12 slots per tile in SetSize allow once per tile.
            mQuadCounter += vertCount;
        }

        /// <summary>
        /// Here any overlap with flag counts as solid, unlike IsSolidTile, which needs all mask
        /// bits. i is an offset from mQuadCounter, not an absolute index.
        /// </summary>
        private void CollisionVAColourHelper(LevelTile tile, int i, float r, float g, float b, float a, LevelTile.SolidEdges flag)
        {
            if ((tile.mSolid & flag) != 0)
            {
                mColours[mQuadCounter + i].r = r; mColours[mQuadCounter + i].g = g;
                mColours[mQuadCounter + i].b = b; mColours[mQuadCounter + i].a = a;
            }
            else
            {
                mColours[mQuadCounter + i].r = 0.0F; mColours[mQuadCounter + i].g = 0.0F;
                mColours[mQuadCounter + i].b = 0.0F; mColours[mQuadCounter + i].a = 0.0F;
            }
        }

        #endregion

        #region Updates

        /// <summary>
        /// Update entities
        /// </summary>
        public void Update(float TimeInterval)
        {
            // This foreach throws if an entity's Update calls AddEntity or RemoveEntity on this
            // layer; the deferred methods exist for that case. Inactive entities are skipped.
            foreach (Entity entity in mEntities)
            {
                if (!entity.Active)
                    continue;

                entity.Update(TimeInterval);
            }
        }

        /// <summary>
        /// Passes this layer so each entity can call back into the collision and lookup queries
        /// above. The same rule about changing mEntities applies.
        /// </summary>
        public void UpdateCollision(float TimeInterval)
        {
            foreach (Entity entity in mEntities)
            {
                if (!entity.Active)
                    continue;

                entity.UpdateCollision(this, TimeInterval);
            }
        }

        /// <summary>
        /// Additions run before deletions, so an entity queued for both in one frame ends up
        /// removed, with OnDeletion called. Added entities go to the end of the list and so draw
        /// last until YSortEntities runs again.
        /// </summary>
        public void ProcessDeferred()
        {
            if (mDeferredAdditions.Count > 0)
            {
                mEntities.AddRange(mDeferredAdditions);
                mDeferredAdditions.Clear();
            }

            foreach (Entity entity in mDeferredDeletions)
            {
                entity.OnDeletion();
                mEntities.Remove(entity);
            }
            mDeferredDeletions.Clear();
        }

        #endregion

        #region Draw Function
        /// <summary>
        /// Passes a null surface, meaning the screen.
        /// </summary>
        public void Draw(System.Drawing.Rectangle screenRect, Vector2i worldOriginInScreenSpace, float layerZ, float zoom, System.Drawing.Color color, bool DrawSolids)
        {
            Draw(null, screenRect, worldOriginInScreenSpace, layerZ, zoom, color, DrawSolids);
        }

        /// <summary>
        /// Draw the level grid layer
        /// </summary>
        /// <param name="destinationSurface">The surface to draw onto (NULL if none - Screen)</param>
        /// <param name="screenRect">Rectangle in destinationSurface to draw onto</param>
        /// <param name="worldOriginInScreenSpace">position of world origin in screen space</param>
        /// <param name="zoom">The zoom scalar factor (1.0F=normal size)</param>
        /// <param name="color">Color to DrawSurface with (Software only), entities and Immediate tiles</param>
        /// <param name="DrawSolids">Whether to overlay the solid data as red over each solid tile</param>
        public void Draw(SdlDotNet.Graphics.Surface destinationSurface, System.Drawing.Rectangle screenRect, Vector2i worldOriginInScreenSpace, float layerZ, float zoom,
            System.Drawing.Color color, bool DrawSolids)
        {
            // The depth mask is set up before anything else, so tiles, solids and entities are all
            // drawn against it. CloseMask at the end turns depth testing off again.
            StartMask(screenRect);
            if (mTileSet == null || !mTileSet.Initialised)
                return; // Needs tileset

            mTileSet.Sprite.Check();

            // Without vertex-array support the lists are rebuilt after each SetAltered, but tiles
            // below are still drawn through DrawImmediate every frame.
            if (!mDisplayList.Generated && !mDisplayList.SupportVertexArrays)
            {
                DrawInit(destinationSurface, color);
            }

            // Draw Tiles
            if (mDisplayList.SupportVertexArrays)
            {
                DrawVertexArray(destinationSurface, screenRect, worldOriginInScreenSpace, layerZ, zoom, color);
            }
            else
            {
                // The matrix applies origin and zoom, so DrawImmediate emits unzoomed world pixels
                // while its clipping tests use zoomed coordinates.
                Tao.OpenGl.Gl.glPushMatrix();
                Tao.OpenGl.Gl.glTranslatef(worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0.0F);
                Tao.OpenGl.Gl.glScalef(zoom, zoom, 1.0F);
                DrawImmediate(destinationSurface, screenRect, worldOriginInScreenSpace, zoom, color, true,
                mTileSet.Sprite.textureId, false);
                Tao.OpenGl.Gl.glPopMatrix();
            }

            // Flushing here submits the batched tiles before the solid overlay and the entities
            // are drawn.
            Batcher.Instance.Flush();

            // Draw Solids
            if (DrawSolids)
            {
                if (mDisplayList.SupportVertexArrays)
                {
                    DrawSolidsVertexArray(destinationSurface, screenRect, worldOriginInScreenSpace, zoom, color);
                }
                else
                {
                    Tao.OpenGl.Gl.glPushMatrix();
                    Tao.OpenGl.Gl.glTranslatef(worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0.0F);
                    Tao.OpenGl.Gl.glScalef(zoom, zoom, 1.0F);
                    // Texture 0 with solidsOnly draws plain quads in translucent red over every
                    // tile that has a solid edge.
                    DrawImmediate(destinationSurface, screenRect, worldOriginInScreenSpace, zoom, System.Drawing.Color.FromArgb(192, 255, 0, 0), true, 0, true);
                    Tao.OpenGl.Gl.glPopMatrix();
                }
            }

            DrawEntities( screenRect, worldOriginInScreenSpace, layerZ, zoom, color);
            CloseMask();
        }

        /// <summary>
        /// Makes two passes over the list. The first clears OnScreen on every entity, culls active
        /// ones by their transformed box against screenRect, and calls PreDraw on the visible ones;
        /// the second draws them, so every PreDraw runs before any Draw. x becomes (x + SlopeFactor
        /// * y) * zoom + origin.X and y becomes y * zoom + origin.Y, so (100, 40) with slope 0.25,
        /// zoom 2 and origin (10, 5) gives (230, 85).
        /// </summary>
        private void DrawEntities(System.Drawing.Rectangle screenRect, Vector2i worldOriginInScreenSpace, float layerZ, float zoom, System.Drawing.Color color)
        {
            Entity entity;
            Vector2i screenPos;
            // First do OnScreen calcs
            System.Collections.IEnumerator e = mEntities.GetEnumerator();
            // The list is enumerated directly, so PreDraw and Draw must not add or remove entities
            // on this layer.
            while (e.MoveNext())
            {
                entity = (Entity)e.Current;
                if (entity == null) continue;

                entity.OnScreen = false;
                if (!entity.Active)
                    continue;


                screenPos = new Vector2i((int)(entity.Position.X + (mSlopeFactor * entity.Position.Y)), (int)entity.Position.Y);
                screenPos.X = (int)(screenPos.X * zoom);
                screenPos.Y = (int)(screenPos.Y * zoom);
                screenPos.X += worldOriginInScreenSpace.X;
                screenPos.Y += worldOriginInScreenSpace.Y;

                System.Drawing.Rectangle box = entity.Box();
                box.X = (int)((box.X + (box.Y * SlopeFactor)) * zoom);
                box.Y = (int)(box.Y * zoom);
                box.X += worldOriginInScreenSpace.X;
                box.Y += worldOriginInScreenSpace.Y;
                box.Width = (int)(box.Width * zoom);
                box.Height = (int)(box.Height * zoom);
                // Culling uses the entity's Box rather than its position, so an entity whose
                // position is off screen still draws if part of its box shows.
                if (!box.IntersectsWith(screenRect))
                    continue;

                entity.OnScreen = true;
                entity.PreDraw(screenPos.X, screenPos.Y, zoom, color); // Do any prep like bullet anims
            }

            // Second Draw rest
            float layerZActual = layerZ;
            e = mEntities.GetEnumerator();
            while (e.MoveNext())
            {
                entity = (Entity)e.Current;
                if (entity == null) continue;
                if (entity.Active && entity.OnScreen)
                {
                    screenPos = new Vector2i((int)(entity.Position.X + (mSlopeFactor * entity.Position.Y)), (int)entity.Position.Y);
                    screenPos.X = (int)(screenPos.X * zoom);
                    screenPos.Y = (int)(screenPos.Y * zoom);
                    screenPos.X += worldOriginInScreenSpace.X;
                    screenPos.Y += worldOriginInScreenSpace.Y;
                    entity.Draw(screenPos.X, screenPos.Y, layerZActual, zoom, color); // Draw it
                }
                // The depth step is taken for every non-null entity, visible or not, so an
                // entity's depth depends on its list index, not on how many entities were drawn
                // before it.
                layerZActual += mEntityZInterval;
            }
            Batcher.Instance.Flush();
        }

        private void DrawVBO(float zoom)
        {
        }

        /// <summary>
        /// Replays the tile list that DrawInit compiled at zoom 1 from origin 0, placing and
        /// scaling it through the matrix.
        /// </summary>
        private void DrawDisplayList(System.Drawing.Rectangle screenRect, Vector2i worldOriginInScreenSpace, float zoom)
        {
            Tao.OpenGl.Gl.glPushMatrix();
            Tao.OpenGl.Gl.glTranslatef(worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0.0F);
            Tao.OpenGl.Gl.glScalef(zoom, zoom, 1.0F);
            Tao.OpenGl.Gl.glCallList(mDisplayList.ListID);
            Tao.OpenGl.Gl.glPopMatrix();
        }

        /// <summary>
        /// Does the same for the solid-edge overlay list in ListID2.
        /// </summary>
        private void DrawSolidsDisplayList(System.Drawing.Rectangle screenRect, Vector2i worldOriginInScreenSpace, float zoom)
        {
            Tao.OpenGl.Gl.glPushMatrix();
            Tao.OpenGl.Gl.glTranslatef(worldOriginInScreenSpace.X, worldOriginInScreenSpace.Y, 0.0F);
            Tao.OpenGl.Gl.glScalef(zoom, zoom, 1.0F);
            Tao.OpenGl.Gl.glCallList(mDisplayList.ListID2);
            Tao.OpenGl.Gl.glPopMatrix();
        }

        /// <summary>
        /// Sends visible tiles to the Batcher through DrawTileBatcher; every cell is visited, and
        /// rows or columns wholly outside screenRect are skipped. Tile steps are truncated to whole
        /// pixels first, so 32-pixel tiles at zoom 0.7 advance 22 pixels rather than 22.4.
        /// </summary>
        private void DrawVertexArray(SdlDotNet.Graphics.Surface destinationSurface, System.Drawing.Rectangle screenRect,
            Vector2i worldOriginInScreenSpace, float layerZ, float zoom, System.Drawing.Color color)
        {
            mQuadCounter = 0;

            int destinationPixX;
            int destinationPixY;
            int destinationPixStartX;

            int screenTilesPixWidth = (int)(this.TileSet.TileWidth * zoom);
            int screenTilesPixHeight = (int)(this.TileSet.TileHeight * zoom);

            mTileSet.Sprite.Check();

            for (int y = 0; y < this.Height; y++)
            {
                destinationPixY = (y * screenTilesPixHeight) + worldOriginInScreenSpace.Y;
                if ((destinationPixY + screenTilesPixHeight) < screenRect.Top)
                    continue; // Not Visible in screenRect
                if (destinationPixY > screenRect.Bottom)
                    continue;

                for (int x = 0; x < this.Width; x++)
                {
                    destinationPixStartX = worldOriginInScreenSpace.X + (x * screenTilesPixWidth);
                    destinationPixX = destinationPixStartX;
                    if (mSlopeFactor != 0.0F)
                    {
                        // Each row shifts right by its pixel offset times SlopeFactor: row 2 with
                        // 32-pixel tiles, zoom 1 and slope 0.5 moves 32 pixels. The column test
                        // below uses the shifted x.
                        destinationPixX += (int)(y * screenTilesPixHeight * mSlopeFactor);
                    }
                    if ((destinationPixX + screenTilesPixWidth) < screenRect.Left)
                        continue; // Not Visible in screenRect
                    if (destinationPixX > screenRect.Right)
                        continue;

                    DrawTileBatcher(destinationSurface, destinationPixX, destinationPixY, layerZ,
                        GetTile(x, y), this.TileSet, zoom, color);
                }
            }
        }

        /// <summary>
        /// Fills mVerts and mColours with twelve vertices per solid tile, then draws them all in
        /// one glDrawArrays call with mQuadCounter as the vertex count. Tiles here are placed
        /// without the SlopeFactor shear.
        /// </summary>
        private void DrawSolidsVertexArray(SdlDotNet.Graphics.Surface destinationSurface, System.Drawing.Rectangle screenRect,
            Vector2i worldOriginInScreenSpace, float zoom, System.Drawing.Color color)
        {
            mQuadCounter = 0;

            int destinationPixX;
            int destinationPixY;

            int screenTilesPixWidth = (int)(this.TileSet.TileWidth * zoom);
            int screenTilesPixHeight = (int)(this.TileSet.TileHeight * zoom);

            mTileSet.Sprite.Check();

            for (int y = 0; y < this.Height; y++)
            {
                destinationPixY = (y * screenTilesPixHeight) + worldOriginInScreenSpace.Y;
                if ((destinationPixY + screenTilesPixHeight) < screenRect.Top)
                    continue; // Not Visible in screenRect
                if (destinationPixY > screenRect.Bottom)
                    continue;

                for (int x = 0; x < this.Width; x++)
                {
                    destinationPixX = worldOriginInScreenSpace.X + (x * screenTilesPixWidth);
                    if ((destinationPixX + screenTilesPixWidth) < screenRect.Left)
                        continue; // Not Visible in screenRect
                    if (destinationPixX > screenRect.Right)
                        continue;

                    // Only move on if it has a solid edge
                    if ((GetTile(x, y).mSolid & LevelTile.SolidEdges.All) == 0)
                        continue;

                    DrawTileCollisionVertexArray(destinationSurface, destinationPixX, destinationPixY,
                        this.TileSet, GetTile(x, y), zoom, System.Drawing.Color.FromArgb(192, 255, 9, 9));
                }
            }

            // Draw
            Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0);
            // Texture 0 and a disabled texture-coordinate array make the triangles colour-only.
            // Stride 0 means tightly packed floats, which matches the vertex and colour structs.
            Tao.OpenGl.Gl.glEnableClientState(Tao.OpenGl.Gl.GL_VERTEX_ARRAY);
            Tao.OpenGl.Gl.glEnableClientState(Tao.OpenGl.Gl.GL_COLOR_ARRAY);
            Tao.OpenGl.Gl.glDisableClientState(Tao.OpenGl.Gl.GL_TEXTURE_COORD_ARRAY);
            Tao.OpenGl.Gl.glVertexPointer(3, Tao.OpenGl.Gl.GL_FLOAT, 0, mVerts);
            Tao.OpenGl.Gl.glColorPointer(4, Tao.OpenGl.Gl.GL_FLOAT, 0, mColours);
            Tao.OpenGl.Gl.glDrawArrays(Tao.OpenGl.Gl.GL_TRIANGLES, 0, mQuadCounter);

            // Reset
            mQuadCounter = 0;

            // Switches the client states off again so later drawing does not read these arrays.
            Tao.OpenGl.Gl.glDisableClientState(Tao.OpenGl.Gl.GL_VERTEX_ARRAY);
            Tao.OpenGl.Gl.glDisableClientState(Tao.OpenGl.Gl.GL_COLOR_ARRAY);
        }

        /// <summary>
        /// Marks the lists as generated first, whichever branch runs. With VBO support, only two
        /// buffer names are requested. Otherwise the tile quads and the solid overlay are each
        /// compiled into a display list at zoom 1 from origin 0, and any earlier list is deleted
        /// first.
        /// </summary>
        private void DrawInit(SdlDotNet.Graphics.Surface destinationSurface, System.Drawing.Color color)
        {
            mDisplayList.Generated = true;

            if (mDisplayList.SupportVertexBufferObjects)
            {
                Tao.OpenGl.Gl.glGenBuffersARB(2, mDisplayList.VBOIDs);
            }
            else if (mDisplayList.SupportDisplayLists)
            {
                if (mDisplayList.ListID != -1)
                    Tao.OpenGl.Gl.glDeleteLists(mDisplayList.ListID, 1);
                mDisplayList.ListID = Tao.OpenGl.Gl.glGenLists(1);
                mTileSet.Sprite.Check();

                Tao.OpenGl.Gl.glNewList(mDisplayList.ListID, Tao.OpenGl.Gl.GL_COMPILE);
                // clip is false so the whole grid is compiled; the list must not depend on the
                // current view.
                DrawImmediate(null, new System.Drawing.Rectangle(), new Vector2i(), 1.0F, color, false, mTileSet.Sprite.textureId, false);
                Tao.OpenGl.Gl.glEndList();

                // Collision
                if (mDisplayList.ListID2 != -1)
                    Tao.OpenGl.Gl.glDeleteLists(mDisplayList.ListID2, 1);
                mDisplayList.ListID2 = Tao.OpenGl.Gl.glGenLists(1);
                Tao.OpenGl.Gl.glNewList(mDisplayList.ListID2, Tao.OpenGl.Gl.GL_COMPILE);
                Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0);
                // All solid tiles share this one glBegin/glEnd block, and the per-vertex colours
                // each tile emits override the colour set here.
                Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_TRIANGLES);
                Tao.OpenGl.Gl.glColor4f(1.0F, 0.0F, 0.0F, 0.75F);
                int x;
                int y;
                int destinationPixX;
                int destinationPixY;
                for (y = 0; y < this.Height; y++)
                {
                    destinationPixY = y * TileSet.TileHeight;
                    for (x = 0; x < this.Width; x++)
                    {
                        destinationPixX = x * TileSet.TileWidth;

                        // Only move on if it has a solid edge
                        if ((GetTile(x, y).mSolid & LevelTile.SolidEdges.All) == 0)
                            continue;

                        DrawImmediateCollisionTile(destinationSurface, destinationPixX, destinationPixY,
                            GetTile(x, y), this.TileSet, 1.0F, System.Drawing.Color.FromArgb(192, 255, 9, 9));
                    }
                }
                Tao.OpenGl.Gl.glEnd();

                Tao.OpenGl.Gl.glEndList();
            }
        }

        /// <summary>
        /// Emits all visible tiles as one GL_QUADS block. The texture is bound before glBegin
        /// because only vertex-level calls are allowed between glBegin and glEnd. With clip set,
        /// visibility is tested in zoomed screen pixels, while positions are emitted in unzoomed
        /// world pixels for the caller's matrix. With solidsOnly, tiles without any solid edge are
        /// left out.
        /// </summary>
        private void DrawImmediate(SdlDotNet.Graphics.Surface destinationSurface, System.Drawing.Rectangle screenRect,
            Vector2i worldOriginInScreenSpace, float zoom, System.Drawing.Color color, bool clip, int texture, bool solidsOnly)
        {
            int destinationPixX;
            int destinationPixY;
            int destinationPixStartX;

            // Using Tex? enable and bind
            Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, texture);

            int screenTilesPixWidth = (int)(this.TileSet.TileWidth * zoom);
            int screenTilesPixHeight = (int)(this.TileSet.TileHeight * zoom);

            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
            Tao.OpenGl.Gl.glColor4f(color.R / 255.0F, color.G / 255.0F, color.B / 255.0F, color.A / 255.0F);

            for (int y = 0; y < this.Height; y++)
            {
                if (clip == true)
                {
                    destinationPixY = (y * screenTilesPixHeight) + worldOriginInScreenSpace.Y;
                    if ((destinationPixY + screenTilesPixHeight) < screenRect.Top)
                        continue; // Not Visible in screenRect
                    if (destinationPixY > screenRect.Bottom)
                        continue;
                }

                for (int x = 0; x < this.Width; x++)
                {
                    if (clip == true)
                    {
                        destinationPixStartX = worldOriginInScreenSpace.X + (x * screenTilesPixWidth);
                        destinationPixX = destinationPixStartX;
                        if ((destinationPixX + screenTilesPixWidth) < screenRect.Left)
                            continue; // Not Visible in screenRect
                        if (destinationPixX > screenRect.Right)
                            continue;
                    }
                    destinationPixX = x * this.TileSet.TileWidth;
                    destinationPixY = y * this.TileSet.TileHeight;

                    // Draw
                    if ((!solidsOnly) || ((GetTile(x, y).mSolid & LevelTile.SolidEdges.All) != 0))
                    {
                        DrawTile(destinationSurface, destinationPixX, destinationPixY,
                            GetTile(x, y), this.TileSet, 1.0F, color);
                    }
                }
            }
            Tao.OpenGl.Gl.glEnd();
        }
        /// <summary>
        /// Builds a clip mask in the depth buffer. With colour writes off and every depth test
        /// passing, a quad over the whole screen is written at z = -100 and a quad over screenRect
        /// at z = 100, leaving different stored depths inside and outside the rectangle. Then
        /// colour writes return, depth writes are locked and the test becomes GL_LESS, so
        /// everything drawn until CloseMask is tested against that fixed mask.
        /// </summary>
        private void StartMask(System.Drawing.Rectangle screenRect)
        {
            // clear
            Tao.OpenGl.Gl.glColorMask(
                 false, false, false,
                 false);

            // enable depth test to halt on mask
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            // GL_ALWAYS lets both mask quads overwrite any depth left over from earlier drawing.
            Tao.OpenGl.Gl.glDepthFunc(Tao.OpenGl.Gl.GL_ALWAYS);


            // draw:  1 at far z (clear map)
            Tao.OpenGl.Gl.glBindTexture(Tao.OpenGl.Gl.GL_TEXTURE_2D, 0);
            Tao.OpenGl.Gl.glDepthMask(true);


            Tao.OpenGl.Gl.glBegin(Tao.OpenGl.Gl.GL_QUADS);
            Tao.OpenGl.Gl.glColor4f(1.0F, 1.0F, 1.0F, 1.0F);
            Tao.OpenGl.Gl.glVertex3f(0, 0, -100);
            Tao.OpenGl.Gl.glVertex3f(SdlDotNet.Graphics.Video.Screen.Width, 0, -100);
            Tao.OpenGl.Gl.glVertex3f(SdlDotNet.Graphics.Video.Screen.Width, SdlDotNet.Graphics.Video.Screen.Height, -100);
            Tao.OpenGl.Gl.glVertex3f(0, SdlDotNet.Graphics.Video.Screen.Height, -100);
            // draw: 0 at near z (single polygon)
            Tao.OpenGl.Gl.glColor4f(0.0F, 0.0F, 0.0F, 1.0F);
            Tao.OpenGl.Gl.glVertex3f(screenRect.Left, screenRect.Top, 100);
            Tao.OpenGl.Gl.glVertex3f(screenRect.Right, screenRect.Top, 100);
            Tao.OpenGl.Gl.glVertex3f(screenRect.Right, screenRect.Bottom, 100);
            Tao.OpenGl.Gl.glVertex3f(screenRect.Left, screenRect.Bottom, 100);
            Tao.OpenGl.Gl.glEnd();

            // enable color
            Tao.OpenGl.Gl.glColor4f(1.0F, 1.0F, 1.0F, 1.0F);
            Tao.OpenGl.Gl.glColorMask(true, true, true, true);

            // lock depth buffer
            Tao.OpenGl.Gl.glDepthMask(false);
            Tao.OpenGl.Gl.glEnable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
            Tao.OpenGl.Gl.glDepthFunc(Tao.OpenGl.Gl.GL_LESS);
        }

        /// <summary>
        /// Only depth testing is switched off. Depth writes stay disabled from StartMask until the
        /// next StartMask enables them again.
        /// </summary>
        private static void CloseMask()
        {
            Tao.OpenGl.Gl.glDisable(Tao.OpenGl.Gl.GL_DEPTH_TEST);
        }

        #endregion
        /// <summary>
        /// MemberwiseClone is shallow, so the copy shares the tile grid, the entity, trigger and
        /// deferred lists, the tileset and the vertex arrays, and tile or entity edits show in
        /// both. Only value fields such as the sizes and the display-list struct are copied, and
        /// that struct's VBOIDs array is still shared.
        /// </summary>
        public GridLayer Duplicate()
        {
            return (GridLayer)this.MemberwiseClone();
        }

        /// <summary>
        /// Copies the tileset's data for tileIndex into every existing tile through Set, so the
        /// tile objects themselves are kept.
        /// </summary>
        public void FillTiles(int tileIndex)
        {
            for (int y = 0; y < this.Height; y++)
            {
                for (int x = 0; x < this.Width; x++)
                {
                    GetTile(x, y).Set(this.TileSet.GetTileData(tileIndex));
                }
            }
        }
        /// <summary>
        /// Cells outside the grid are skipped rather than clamped, because GetTile would otherwise
        /// redirect them onto edge tiles. minX = -2 with width 5 fills columns 0 to 2.
        /// </summary>
        public void FillTiles(int tileIndex, int minX, int minY, int width, int height)
        {
            for (int y = minY; y < minY + height; y++)
            {
                for (int x = minX; x < minX + width; x++)
                {
                    if (x >= 0 && x < this.Width && y >= 0 && y < this.Height)
                    {
                        GetTile(x, y).Set(this.TileSet.GetTileData(tileIndex));
                    }
                }
            }
        }

        // Helpers
        public Vector2i TileToWorld(Vector2i tilePos)
        {
            // Returns a tile's pixel centre: tile (3, 1) with 32-pixel tiles gives (112, 48). With
            // odd tile sizes the half rounds down, so 15 / 2 = 7.
            int worldX = (tilePos.X * this.TileSet.TileWidth) + (this.TileSet.TileWidth / 2);
            int worldY = (tilePos.Y * this.TileSet.TileHeight) + (this.TileSet.TileHeight / 2);
            return new Vector2i(worldX, worldY);
        }

        /// <summary>
        /// Three floats with no padding, matching glVertexPointer(3, GL_FLOAT, 0), where stride 0
        /// means tightly packed.
        /// </summary>
        public struct vertex
        {
            public float x;
            public float y;
            public float z;
        };
        /// <summary>
        /// Two floats per texture corner, as written by DrawTileVertexArray.
        /// </summary>
        public struct texcoord
        {
            public float u;
            public float v;
        }
        /// <summary>
        /// Four floats in r, g, b, a order, matching glColorPointer(4, GL_FLOAT, 0), with values in
        /// 0..1.
        /// </summary>
        public struct colour
        {
            public float r;
            public float g;
            public float b;
            public float a;
        }
    }
}
