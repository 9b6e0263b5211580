namespace Jalromex.Entities {
    using System;
    using System.Collections.Generic;
    using Jalromex.Maths;
    using System.Drawing;

    /// <summary>
    /// We can calculate the frequent need to check for collisions by using
    /// this 'middle man' class, which contains all the data about dynamic
    /// objects in a scene
    /// </summary>
    public class DynamicCollision {
        /// <summary>
        /// Our set of all objects in this collision
        /// </summary>
        protected List<Dynamic> mObjects = new List<Dynamic>();

        /// <summary>
        /// Clear the collision data
        /// </summary>
        public virtual void Clear() {
            // Clear the objects
            mObjects.Clear();
        }

        /// <summary>
        /// Add a dynamic to our set
        /// </summary>
        /// <param name="obj"></param>
        public virtual void AddDynamic(Dynamic obj){
            // Set the objects dynamic system collision correctly
            obj.ObjectCollision = this;

            // Perform the actual adding
            mObjects.Add(obj);
        }

        /// <summary>
        /// Remove a dynamic from our set
        /// </summary>
        /// <param name="obj"></param>
        public virtual void RemoveDynamic(Dynamic obj) {
            // Set the objects dynamic system collision correctly
            obj.ObjectCollision = null;

            //Perform the actual removal
            mObjects.Remove(obj);
        }

        /// <summary>
        /// Remove all deactivated Dynamics of the type specified
        /// </summary>
        /// <param name="type"></param>
        public void RemoveAllDeactivatedOfType(int type) {
            // Go through all out objects
            foreach (Dynamic d in mObjects.ToArray()) {
                // RemoveDynamic changes mObjects and clears the object's ObjectCollision. The loop
                // walks the ToArray copy so that removing during the walk does not break the
                // enumeration.
                if (d.Type == type && d.Active == false) {
                    RemoveDynamic(d);
                }
            }
        }

        // Update the collision information
        public virtual void UpdateDynamicCollision(float TimeInterval) {

            // Every Intersecting flag is reset first so the flags reflect only this pass. Inactive
            // objects are reset too but are never set again, so they read false afterwards.
            Dynamic innerDyn;
            // Reset the intersecting flag
            foreach (Dynamic d in mObjects)
                d.Intersecting = false;

            // The loop tests each unordered pair once: 4 objects give 3+2+1 = 6 tests. The outer
            // bound stops one short because the last object has no later partner. With 0 or 1
            // objects the bound is -1 or 0, so the body never runs.
            for (int outerCounter = 0;
                outerCounter < mObjects.Count - 1;
                ++outerCounter) {
                // Get the first target of our collision test
                Dynamic outerDyn = mObjects[outerCounter];

                // Check if the object needs to check for collections
                if (outerDyn.Active == false)
                    continue;

                // We will check all objects after this object in the collision
                for (int innerCounter = outerCounter + 1;
                    innerCounter < mObjects.Count;
                    ++innerCounter) {

                    // Get the second target of our collision test
                    innerDyn = mObjects[innerCounter];

                    // Check if the object needs to check for collections
                    if (innerDyn.Active == false)
                        continue;

                    // We must first test if the objects are a collision type
                    if ((outerDyn.CollisionFlags & innerDyn.CollidesWith) == 0)
                        continue;
                    // A pair is only tested when each side accepts the other: outer's
                    // CollisionFlags must share a bit with inner's CollidesWith, and inner's
                    // CollisionFlags with outer's CollidesWith. If only one side is interested,
                    // the pair is skipped and neither object is flagged.
                    if ((innerDyn.CollisionFlags & outerDyn.CollidesWith) == 0)
                        continue; 
                
                    // Test
                    if (outerDyn.Intersects(innerDyn)) {
                        // Each pair is visited once, so both objects are flagged here. The flag is
                        // never cleared inside the loop, so an object stays marked once any of its
                        // pairs intersects during this pass.
                        outerDyn.Intersecting = true;
                        innerDyn.Intersecting = true;
                    }
                }
            }
        }

        /// <summary>
        /// Test if a rectangle is located in objects, and return the first
        /// object that collides with the rectangle
        /// </summary>
        /// <param name="rect"></param>
        /// <param name="objectToIgnore"></param>
        /// <param name="colType"></param>
        /// <returns></returns>
        public virtual Dynamic IsSolidRect(Rectangle rect, Dynamic objectToIgnore, 
            CollisionFlags colType) {
            // We must go through all our objects
            foreach (Dynamic d in mObjects) {
                // Skip the object if it is de-activated
                if (d.Active == false)
                    continue;

                // Avoid the object we are ignoring collision detection from
                if (d == objectToIgnore)
                    continue;

                // Do many checks:
                //  Make sure the object has our collision types
                if ((d.CollisionFlags & colType) == 0)
                    continue;
                
                // Have the object perform a intersect test on the rectangle
                if (d.Intersects(rect))
                    return d;
            }

            // Never found an intersection
            return null;
        }

        /// <summary>
        /// Test if a point is within any object in the collision
        /// </summary>
        /// <param name="position"></param>
        /// <param name="objectToIgnore"></param>
        /// <param name="colType"></param>
        /// <returns></returns>
        public virtual bool IsSolidPoint(Vector2f position, Dynamic objectToIgnore,
            CollisionFlags colType) {
            // We must go through all our objects
            foreach (Dynamic d in mObjects) {
                // Skip the object if it is de-activated
                if (d.Active == false)
                    continue;
                
                // Do many checks:
                //  Make sure the object has our collision types
                if ((d.CollisionFlags & colType) == 0)
                    continue;

                // Avoid the object we are ignoring collision detection from
                if (d == objectToIgnore)
                    continue;

                // Have the object perform a intersect test on the point
                if (d.Intersects(position))
                    return true;
            }

            // Never found an intersection
            return false;
        }

        /// <summary>
        /// Test if a point is within any object in the collision
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <param name="objectToIgnore"></param>
        /// <param name="colType"></param>
        /// <returns></returns>
        public bool IsSolidPoint(int x, int y, Dynamic objectToIgnore,
            CollisionFlags colType) {
            // The int coordinates become a Vector2f. This overload is not virtual, so a subclass
            // that overrides the Vector2f version also changes how this one behaves.
            return IsSolidPoint(new Vector2f(x, y), objectToIgnore, colType);
        }

        /// <summary>
        /// Get an object at a point
        /// </summary>
        /// <param name="x">X coord</param>
        /// <param name="y">Y coord</param>
        /// <returns></returns>
        public Dynamic GetAtPoint(int x, int y, Dynamic objectToIgnore,
            CollisionFlags colType) {
            // The int coordinates become a Vector2f. This overload is not virtual, so a subclass
            // that overrides the Vector2f version also changes how this one behaves.
            return GetAtPoint(new Vector2f(x, y), objectToIgnore, colType);
        }

        /// <summary>
        /// Get an object at a point
        /// </summary>
        /// <param name="position"></param>
        /// <param name="objectToIgnore"></param>
        /// <param name="colType"></param>
        /// <returns></returns>
        public virtual Dynamic GetAtPoint(Vector2f position, Dynamic objectToIgnore,
            CollisionFlags colType) {
            // We must go through all our objects
            foreach (Dynamic d in mObjects) {
                // Skip the object if it is de-activated
                if (d.Active == false)
                    continue;
                
                // Do many checks:
                //  Make sure the object has our collision types
                if ((d.CollisionFlags & colType) == 0)
                    continue;

                // Avoid the object we are ignoring collision detection from
                if (d == objectToIgnore)
                    continue;

                // Have the object perform a intersect test on the point
                if (d.Intersects(position))
                    return d;
            }

            // Never found an intersection
            return null;
        }


        /// <summary>
        /// "Move" a horizontal LINE vertically, and test where the collision stopped
        /// </summary>
        /// <param name="x"></param>
        /// <param name="ystart"></param>
        /// <param name="yend"></param>
        /// <param name="objectToIgnore"></param>
        /// <param name="colType"></param>
        /// <returns></returns>
        public int TestCollisionLineV(int x, int ystart, int yend,
            Dynamic objectToIgnore, CollisionFlags colType) {
            // Cycle through the line
            for (int y = ystart; y <= yend; y++) {
                // Test the current point
                if (IsSolidPoint(x, y, objectToIgnore, colType) == true)
                    return y;
            }

            // Never anything at our intended coords
            return yend;
        }


        /// <summary>
        /// "Move" a vartical LINE horizontally, and test where the collision stopped
        /// </summary>
        /// <param name="y"></param>
        /// <param name="xstart"></param>
        /// <param name="xend"></param>
        /// <param name="objectToIgnore"></param>
        /// <param name="colType"></param>
        /// <returns></returns>
        public int TestCollisionLineH(int y, int xstart, int xend,
            Dynamic objectToIgnore, CollisionFlags colType) {
            // Cycle through the line
            for (int x = xstart; x <= xend; x++) {
                // Test the current point
                if (IsSolidPoint(x, y, objectToIgnore, colType) == true)
                    return x;
            }

            // Never anything at our intended coords
            return xend;
        }

        /// <summary>
        /// Force two dynamics to stay away from each other. Take into account
        /// their force and current movement.
        /// </summary>
        /// <param name="obj1"></param>
        /// <param name="obj2"></param>
        private void ForceDynamicsApart(Dynamic obj1, Dynamic obj2) {
            // Calculate the Area of the two objects
            float Area1 = obj1.Area * obj1.Area;
            float Area2 = obj2.Area * obj2.Area;

            // Calculate how much force to move each object
            float force = 0.5f;

            // Get the vector between the two
            Vector2f dirVec = obj1.Position - obj2.Position;

            // See if they are even using the same xy coords
            if (dirVec.Length > 0.01f) {
                // Normalize only runs when the objects are more than 0.01 apart. Objects at the
                // same or nearly the same position have no usable direction, so they get no push.
                dirVec.Normalize();

                // Calculate how far the object 1 needs to move
                Vector2f force1 = dirVec * force;
                Vector2f force2 = dirVec * force;

                // Move the objects:
                if (obj1.Y < obj2.Y)
                    obj1.SetPush(force1);
                else
                    obj2.SetPush(force2);
            }
        }
    }
}
