/*
 * Base for map editor actions: it holds a name and the Level acted on, shows the level only to
 * subclasses, and gives Do, Undo and Redo empty bodies for subclasses to override.
 */
using System;
using Jalromex.World;
using SdlDotNet.Graphics;
using Jalromex.Maths;

namespace Jalromex.Editors
{
    class MapEditorAction : Action
    {
        private Level mLevel;
        private string mName = "";

        public MapEditorAction(string name, Level level)
        {
            mLevel = level;
            mName = name;
        }

        public virtual void Do()
        {
        }
        public virtual void Undo()
        {
        }
        public virtual void Redo()
        {
        }
        public string GetName()
        {
            return mName;
        }

        protected Level Level
        {
	        get  
            {
                return mLevel;
            }
        }
    }
}
