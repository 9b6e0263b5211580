/*
 * Builds and draws an undirected graph of root points whose links stay symmetric: each add or
 * remove touches both nodes' neighbour lists. ReassessNeighbours rebuilds one node's links against
 * a whole network. It links to every node closer than 100 units, then prunes with CullNeighbours,
 * which drops the farther of any two neighbours lying in nearly the same direction. Render draws
 * each link as a textured line and marks the node, so a neighbour drawing later skips the shared
 * edge.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalromex.Maths;
using Jalromex.Core;

namespace ProcGenGame
{
    class RootNode
    {
        private Vector3f mPosition;
        private List<RootNode> mNeighbours = new List<RootNode>();
        
        public List<RootNode> Neighbours
        {
            get { return mNeighbours; }
        }

        public Vector3f Position
        {
            get { return mPosition; }
            set { mPosition = value; }
        }

        public RootNode NextNode;
        
        public bool Rendered;
        public RootNode(Vector3f position)
        {
            Position = position;
        }

        public float DistanceTo(RootNode node)
        {
            return (node.Position - Position).Length;
        }

        public void LinkTo(RootNode node)
        {
            // The Contains checks keep both lists free of duplicates when the same pair is linked
            // twice.
            if(!mNeighbours.Contains(node))
            {
                mNeighbours.Add(node);
            }
            if(!node.Neighbours.Contains(this))
            {
                node.Neighbours.Add(this);
            }
        }
        /// <summary>
        /// 1. unlinks this node from every current neighbour
        /// 2. checks potential neighbours and add them to the list if appropriate
        /// </summary>
        public void ReassessNeighbours(List<RootNode> network)
        {
            // 1.
            foreach (RootNode rootnode in mNeighbours)
            {
                
                // Only the back-links are removed inside the loop. This node's own list is cleared
                // afterwards, since changing it during foreach would throw.
                if (rootnode != this)
                {
                    if (rootnode.Neighbours.Contains(this))
                    {
                        rootnode.Neighbours.Remove(this);
                    }
                }


            }
            mNeighbours.Clear();
           
            // 2.
            Vector3f toNode;
            foreach (RootNode rootnode in network)
            {
                if (rootnode != this)
                {
                    toNode = rootnode.Position - mPosition;
                    // Links added here skip LinkTo's duplicate check. Culling runs after each
                    // candidate on both ends, so lists stay pruned as the network is scanned.
                    if (toNode.Length < 100)
                    {
                        mNeighbours.Add(rootnode);
                        rootnode.Neighbours.Add(this);
                    }
                    CullNeighbours();
                    rootnode.CullNeighbours();
                }
            }

        }
        public void CullNeighbours()
        {
            // Deletions are collected first and applied after both loops, since the lists cannot
            // change while being enumerated.
            List<RootNode> toDelete = new List<RootNode>();
            foreach (RootNode n1 in mNeighbours)
            {
                Vector3f D1 = n1.Position - Position;
                float length = D1.Length;
                // A neighbour at the same position keeps a zero direction, so its dot product is 0
                // and it is never culled.
                if (length > 0)
                    D1.Normalize();
                foreach (RootNode n2 in mNeighbours)
                {
                    if (n1 != n2)
                    {
                        Vector3f D12 = n2.Position - Position;
                        float length2 = D12.Length;
                        if (length2 > 0)
                            D12.Normalize();

                        float DoT = D1.DotProduct(D12);
                        // A dot product above 0.8 means the directions are within about 37
                        // degrees. For example, neighbours at (10,0) and (20,1) relative to this
                        // node give about 0.999, so the farther one at (20,1) is removed. With
                        // equal lengths the pair is visited both ways and both are removed.
                        if (DoT > 0.8f)
                        {
                            if (length < length2)
                            {
                                if (!toDelete.Contains(n2))
                                {
                                    toDelete.Add(n2);
                                }
                            }
                            else
                            {
                                if (!toDelete.Contains(n1))
                                {
                                    toDelete.Add(n1);
                                }
                            }
                        }
                    }
                }
            }

            foreach (RootNode n in toDelete)
            {
                mNeighbours.Remove(n);
                // Removing from both sides keeps the links symmetric.
                n.Neighbours.Remove(this);
            }
        }
        public void Render(ColorF col)
        {
            TextureResource t = Game.GetTextureResource(Game.TextureIndex.CircleFill);
            var surface = t.Surface;
            foreach (RootNode n in mNeighbours)
            {
                // Rendered is set here and never cleared in this class. An edge to a neighbour
                // that is already marked is skipped because that neighbour drew it.
                if (n.Rendered == false)
                {
                    Game.DrawTexturedLine2(Game.TextureIndex.Spot, Position, n.Position, 0.1f, col);
                }
            }
            Rendered = true;
        }
        public void RenderOpenNode()
        {
            Game.DrawSprite(Game.TextureIndex.ThickRing, Position, 8.0f, 1.0f, new ColorF(0.0f, 0.6f, 0.0f, 1.0f));
        }
        public void RenderClosedNode()
        {
            Game.DrawSprite(Game.TextureIndex.CircleFill, Position, 6.0f, 1.0f, new ColorF(0.6f, 0.0f, 0.0f, 1.0f));
        }
    }
}
