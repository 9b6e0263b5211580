/*
 * Plays a sequence of frames cut from one texture. Frames come from an XML file through Load or
 * from a sprite-sheet row through FromInitData, and Save writes them back out. Update accumulates
 * elapsed milliseconds and calls NextFrame, which loops or stops at the end. Every draw overload
 * ends in DrawPrepare, which turns a frame's source rectangle and handle into a screen rectangle
 * for either the GLSprite or the Batcher. The playback state, the current frame index and the
 * frame timer are shared by the update, editing and drawing methods.
 */
namespace Jalromex.Animationery
{
    using System;
    using System.Collections;
    using System.Drawing;
    using System.Xml;
    using SdlDotNet.Graphics;
    using Jalromex.Drawing;
    using Jalromex.Filing;
    using Jalromex.Maths;

    public class Animation
    {
        public enum PlaybackType
        {
            Stopped,
            Paused,
            Forwards,
        }

        TextureHandle mTextureHandle;
        public TextureHandle TextureHandle
        {
            get { return mTextureHandle; }
        }

        /// <summary>
        /// Holds Frame objects; AddFrame, InsertFrameBefore and DeleteFrame each move mCurrentFrame
        /// as they change the list.
        /// </summary>
        ArrayList mFrames = new ArrayList();
        Surface mSurface = null;
        GLSprite mSprite = null;
        
        /// <summary>
        /// Milliseconds spent in the current frame; Update carries the remainder over when it
        /// advances.
        /// </summary>
        int mFrameTimer = 0;
        int mDuration = 0;
        bool mLooping = false;
        /// <summary>
        /// Counts completed loops during playback, but Load also fills it from the settings element
        /// and Reset sets it to zero.
        /// </summary>
        int mNumLoops = 0;
        int mCurrentFrame = 0;
        PlaybackType mPlaybackType = PlaybackType.Forwards;

        /// <summary>
        /// True only after the Update or NextFrame call that moved to a new frame; each Update
        /// clears it first.
        /// </summary>
        bool mFreshFrame = false;
        public bool FreshFrame
        {
            get { return mFreshFrame; }
        }

        string mAnimationName;

        /// <summary>
        /// Assigns field by field, so afterwards both animations hold the same ArrayList object and
        /// adding or removing frames through either one changes both. The playback position is
        /// copied as values, so the two animations then advance independently.
        /// </summary>
        public void CopyFrom(Animation animation)
        {
            mAnimationName = animation.mAnimationName;
            mFrames = animation.mFrames;
            mSurface = animation.mSurface;
            mSprite = animation.mSprite;
            mTextureHandle = animation.mTextureHandle;
            mFrameTimer = animation.mFrameTimer;
            mDuration = animation.mDuration;
            mLooping = animation.mLooping;
            mNumLoops = animation.mNumLoops;
            mCurrentFrame = animation.mCurrentFrame;
            mPlaybackType = animation.mPlaybackType;
            mFreshFrame = animation.mFreshFrame;
        }

        public static Animation FromInitData(AnimInitData initData)
        {
            if (initData != null)
            {
                return FromInitData(initData.mTextureName, initData.mSize, initData.mStartX, initData.mStartY, initData.mNumFrames,
                                    initData.mLooping, initData.mHandlePos);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds frames from one row of a sprite sheet. For example, size 32x32 with startX 2,
        /// startY 1 and numFrames 3 gives source rectangles at x 64, 96 and 128, all at y 32. The
        /// result is stopped at frame 0, so Play must be called before Update will advance it.
        /// </summary>
        public static Animation FromInitData(string textureName, Size size, int startX, int startY, int numFrames, bool looping, AnimInitData.HandlePos handlePos)
        {
            // Texture names are lowercased and resolved under the bitmaps folder, e.g. "Hero"
            // becomes "Resources/bitmaps/hero.png".
            string textureNamePath = "Resources/bitmaps/" + textureName.ToLower() + ".png";
            Animation anim = new Animation();
            anim.LoadTexture(textureNamePath);

            int x = startX * size.Width;
            int y = startY * size.Height;

            // Calculate the texture width and height
            TextureHandle handle = TextureLoader.Instance.Load(textureNamePath);
            Surface surface = TextureLoader.Instance.GetTexture(handle);

            int textureWidth = surface.Width;
            int textureHeight = surface.Height;

            for (int f = 0; f < numFrames; f++)
            {
                Frame frame = new Frame();
                anim.AddFrame(frame);

                // Every frame gets a fixed 66 ms duration; this path has no per-frame timing.
                frame.duration = 66;
                frame.frame = new System.Drawing.Rectangle(x, y, size.Width, size.Height);

                // DrawPrepare adds handle.Y to the draw position to place the frame's bottom edge.
                // BottomCentre (0) puts the bottom at y and TopCentre (height) puts the top at y.
                // For a 32-high frame, LowerCentre gives 8 and Centre gives 16. In every listed
                // case X is minus half the width, which centres the frame horizontally.
                switch (handlePos)
                {
                    case AnimInitData.HandlePos.BottomCentre:
                        {
                            frame.handle = new Vector2i(-size.Width / 2, 0);
                        } break;

                    case AnimInitData.HandlePos.LowerCentre:
                        {
                            frame.handle = new Vector2i(-size.Width / 2, size.Height/4);
                        } break;
                        
                    case AnimInitData.HandlePos.Centre:
                        {
                            frame.handle = new Vector2i(-size.Width / 2, size.Height / 2);
                        } break;

                    case AnimInitData.HandlePos.TopCentre:
                        {
                            frame.handle = new Vector2i(-size.Width / 2, size.Height);
                        } break;
                }
                
                frame.movement = new System.Drawing.Rectangle(0, 0,0,0 );

                // Frames run left to right along one row and y never changes, so the row must hold
                // numFrames cells starting at startX.
                x += size.Width;
            }
           
            anim.SetLooping(looping);
            // Needed because each AddFrame made the newest frame current.
            anim.CurrentFrame = 0;
            anim.Playback = PlaybackType.Stopped;

            return anim;
        }

        /// <summary>
        /// Replaces the frames with those in an XML file, adding ".xml" when the name lacks it. For
        /// the animation, texture and settings elements, the last one found wins. Frame elements
        /// anywhere in the document are added in document order, which leaves the last frame
        /// current. A missing or malformed looping or numloops attribute makes Parse throw.
        /// </summary>
        public void Load(string FileNameRelativePath)
        {
            mFrames.Clear();
            if(!FileNameRelativePath.EndsWith(".xml")) 	FileNameRelativePath += ".xml";

            XmlDocument doc = new XmlDocument();
            // With no resolver, external references in the document such as DTDs are not fetched
            // during loading.
            doc.XmlResolver = null;
            doc.Load(FileNameRelativePath);

            XmlNodeList nodes = doc.GetElementsByTagName("animation");

            foreach(XmlElement elem in nodes)
            {
                mAnimationName = elem.GetAttribute("name");
            }

            nodes = doc.GetElementsByTagName("texture");
            
            foreach(XmlElement elem in nodes)
            {
                string textureName = elem.GetAttribute("name");
                
                mTextureHandle = TextureLoader.Instance.Load(textureName);

                mSurface = TextureLoader.Instance.GetTexture(mTextureHandle);
                mSprite = new GLSprite(mSurface);
            }

            nodes = doc.GetElementsByTagName("settings");
            foreach (XmlElement elem in nodes)
            {
                mLooping = bool.Parse(elem.GetAttribute("looping"));
                mNumLoops = int.Parse(elem.GetAttribute("numloops"));
            }

            nodes = doc.GetElementsByTagName("frame");

            foreach(XmlElement elem in nodes)
            {
                Frame frame = new Frame();
                frame.Deserialise(elem);
                AddFrame(frame);
            }
        }

        /// <summary>
        /// Writes the file name without its extension as the name attribute, e.g.
        /// "anims\\hero\\walk.xml" gives "walk". It then writes the frames, the texture and the
        /// settings, and saves to the path with ".xml" restored.
        /// </summary>
        public void Save(string FileNameRelativePath)
        {
            if(FileNameRelativePath.EndsWith(".xml")) FileNameRelativePath = FileNameRelativePath.Remove(FileNameRelativePath.Length - 4);

            XmlDocument doc = new XmlDocument();
            XmlAttribute att = null;

            doc.AppendChild(doc.CreateXmlDeclaration("1.0", "", ""));
            XmlElement element = doc.CreateElement("animation");

            doc.AppendChild(element);

            att = doc.CreateAttribute("name");
            string[] parts = FileNameRelativePath.Split('\\');
            att.Value = parts[parts.Length - 1];
            doc.DocumentElement.Attributes.Append(att);

            FileNameRelativePath += ".xml";

            foreach(Frame frame in mFrames)
                frame.Serialise(doc);

            XmlElement textureElement = doc.CreateElement("texture");
            if (mTextureHandle.filename != null)
                element.AppendChild(textureElement);

            att = doc.CreateAttribute("name");
            att.Value = mTextureHandle.filename;
            textureElement.Attributes.Append(att);

            XmlElement settingsElement = doc.CreateElement("settings");
            element.AppendChild(settingsElement);

            att = doc.CreateAttribute("looping");
            att.Value = mLooping.ToString();
            settingsElement.Attributes.Append(att);
            
            att = doc.CreateAttribute("numloops");
            att.Value = mNumLoops.ToString();
            settingsElement.Attributes.Append(att);

            doc.Save(FileNameRelativePath);
        }

        /// <summary>
        /// Rewinds to the first frame and clears the timer and the loop count. The playback type is
        /// left as it is, so a stopped animation still needs Play.
        /// </summary>
        public void Reset()
        {
            mFrameTimer = 0;
            mCurrentFrame = 0;
            mNumLoops = 0;
        }

        /// <summary>
        /// Advances at most one frame per call, and only when the accumulated time strictly exceeds
        /// the current frame's duration. With a 66 ms frame and a 60 ms timer, a 16 ms update gives
        /// 76, which steps to the next frame and keeps 10. A single 200 ms update steps once and
        /// leaves 134 to carry into later calls.
        /// </summary>
        public void Update(int durationInMs)
        {
            mFreshFrame = false;
            if(mPlaybackType == PlaybackType.Paused) return;
            if(mPlaybackType == PlaybackType.Stopped) return;
            // Both checks run only while playing, so a stopped or paused animation with no frames
            // does not throw here.
            if(mFrames.Count == 0) throw new Exception(string.Format("Zero frames in animation {0}", mAnimationName));
            if(mCurrentFrame >= mFrames.Count) throw new Exception(string.Format("Referencing non-existent frame #{0} in animation {1}", mCurrentFrame, mAnimationName));

            mFrameTimer += durationInMs;

            Frame frame = (Frame)mFrames[mCurrentFrame];

            if(mFrameTimer > frame.duration)
            {
                mFrameTimer -= frame.duration;
                NextFrame(false);
            }
        }

        public bool IsFinished()
        {
            return(mPlaybackType == PlaybackType.Stopped);
        }

        public PlaybackType Playback
        {
            get { return mPlaybackType; }
            set { mPlaybackType = value; }
        }

        public void SetLooping(bool looping)
        {
            mLooping = looping;
        }

        public bool IsLooping()
        {
            return mLooping;
        }

        public int GetNumLoopsPlayed()
        {
            return mNumLoops;
        }

        public int CurrentFrame
        {
            get { return mCurrentFrame; }
            // Clamps into the frame range, e.g. 7 with 5 frames becomes 4; with no frames the
            // result is -1.
            set
            {
                mCurrentFrame = value;
                if(mCurrentFrame < 0) mCurrentFrame = 0;
                if(mCurrentFrame >= mFrames.Count) mCurrentFrame = mFrames.Count - 1;
            }
        }

        /// <summary>
        /// Wraps from the first frame to the last only when looping; otherwise it stays at 0.
        /// Unlike NextFrame, it neither sets FreshFrame nor touches the loop count.
        /// </summary>
        public void PrevFrame(bool updateTimer)
        {
            if(mCurrentFrame == 0 && mLooping)
            {
                mCurrentFrame = mFrames.Count - 1;
            }
            else if(mCurrentFrame > 0)
            {
                mCurrentFrame--;
            }

            if(updateTimer) mFrameTimer = 0;
        }

        /// <summary>
        /// Stepping past the last frame either wraps to 0 and counts a loop, or stops playback on
        /// the last frame, which makes IsFinished true. With 3 frames, index 2 becomes 3, equal to
        /// the count, so it becomes 0 when looping and 2 otherwise. Update passes false because it
        /// has already subtracted the elapsed duration from the timer.
        /// </summary>
        public void NextFrame(bool updateTimer)
        {
            if(mCurrentFrame < mFrames.Count)
            {
                mCurrentFrame++;
            }

            if(mCurrentFrame == mFrames.Count)
            {
                if(mLooping)
                {
                    mNumLoops++;
                    mCurrentFrame = 0;
                }
                else
                {
                    mPlaybackType = PlaybackType.Stopped;
                    mCurrentFrame = mFrames.Count - 1;
                }
            }

            mFreshFrame = true;
            if(updateTimer) mFrameTimer = 0;
        }

        public void Play()
        {
            mPlaybackType = PlaybackType.Forwards;
        }

        public void Stop()
        {
            mPlaybackType = PlaybackType.Stopped;
        }
        public bool IsPaused()
        {
            return mPlaybackType == PlaybackType.Paused;
        }

        public void Pause()
        {
            mPlaybackType = PlaybackType.Paused;
        }

        /// <summary>
        /// Resumes only from Paused; a Stopped animation needs Play.
        /// </summary>
        public void Unpause()
        {
            if(mPlaybackType == PlaybackType.Paused)
            {
                mPlaybackType = PlaybackType.Forwards;
            }
        }

        public Frame GetCurrentFrame()
        {
            return (Frame)mFrames[mCurrentFrame];
        }

        public Frame GetFrame(int index)
        {
            return (Frame)mFrames[index];
        }

        public int GetNumFrames()
        {
            return mFrames.Count;
        }

        /// <summary>
        /// Replaces the texture and builds a new sprite on its surface; the frame rectangles are
        /// kept as they are.
        /// </summary>
        public void LoadTexture(string RelativePath)
        {
            string texName = RelativePath;
            mTextureHandle = TextureLoader.Instance.Load(texName);

            mSurface = TextureLoader.Instance.GetTexture(mTextureHandle);
            mSprite = new GLSprite(mSurface);
        }

        public string GetTextureName()
        {
            return mTextureHandle.filename;
        }

        public void AddFrame(Frame frame)
        {
            mFrames.Add(frame);
            mCurrentFrame = mFrames.Count - 1;
        }

        /// <summary>
        /// Keeps the same frame current where possible. Deleting index 1 while on frame 3 moves the
        /// index to 2. Deleting the current frame moves to the one before it, and index 0 stays at
        /// 0.
        /// </summary>
        public void DeleteFrame(int index)
        {
            mFrames.RemoveAt(index);
            if(mCurrentFrame >= index) mCurrentFrame--;
            if(mCurrentFrame < 0) mCurrentFrame = 0;
        }

        /// <summary>
        /// Clamps the index into 0..count, so any index past the end appends; the inserted frame
        /// becomes current.
        /// </summary>
        public void InsertFrameBefore(int index, Frame frameToInsert)
        {
            if(index > mFrames.Count) index = mFrames.Count;
            if(index < 0) index = 0;

            mFrames.Insert(index, frameToInsert);
            mCurrentFrame = index;
        }

        /// <summary>
        /// Every Draw and DrawScaled overload ends in the last DrawScaled. A missing scale becomes
        /// 1 and a missing frame number becomes the current frame.
        /// </summary>
        public void Draw(int x, int y, bool flipX, Color color)
        {
            Draw(x, y, null, flipX, color);
        }

        public void Draw(int x, int y, Surface destination, bool flipX, Color color)
        {
            Draw(x, y, mCurrentFrame, destination, flipX, color);
        }

        public void Draw(int x, int y, int frameNumber, bool flipX)
        {
            Draw(x, y, frameNumber, flipX, Color.White);
        }

        public void Draw(int x, int y, int frameNumber, bool flipX, Color color)
        {
            Draw(x, y, frameNumber, null, flipX, color);
        }

        public void Draw(int x, int y, int frameNumber, Surface destination, bool flipX, Color color)
        {
            DrawScaled(x, y, frameNumber, destination, 1.0f, flipX, color);
        }

        public void DrawScaled(int x, int y, float scale, bool flipX, Color color)
        {
            DrawScaled(x, y, null, scale, flipX, color);
        }

        public void DrawScaled(int x, int y, Surface destination, float scale, bool flipX, Color color)
        {
            DrawScaled(x, y, CurrentFrame, destination, scale, flipX, color);
        }

        public void DrawScaled(int x, int y, int frameNumber, float scale, bool flipX, Color color)
        {
            DrawScaled(x, y, frameNumber, (Surface)null, scale, flipX, color);
        }

        /// <summary>
        /// Does nothing until a texture has been loaded. Mirroring comes from the rectangles built
        /// by DrawPrepare.
        /// </summary>
        public void DrawScaled(int x, int y, int frameNumber, Surface destination, float scale, bool flipX, Color color)
        {
            if (mSurface == null)
                return;

            Rectangle destrect, sourcerect;

            DrawPrepare(x, y, frameNumber, scale, flipX, out destrect, out sourcerect);

            mSprite.Draw(sourcerect, destrect, color, false, false, 0);
        }

        public void DrawScaledBatcher(int x, int y, float z, float scale, bool flipX, bool flipY, Color color)
        {
            DrawScaledBatcher(x, y, z, CurrentFrame, scale, flipX, flipY, color);
        }

        public void DrawScaledBatcher(int x, int y, float z, int frameNumber, float scale, bool flipX, bool flipY, Color color)
        {
            if (mSurface == null)
                return;

            Rectangle destrect, sourcerect;

            DrawPrepare(x, y, frameNumber, scale, flipX, out destrect, out sourcerect);

            // Horizontal mirroring is already in sourcerect from DrawPrepare, so only flipY is
            // passed on as a flag.
            Batcher.Instance.Blit(mTextureHandle, sourcerect, destrect, z, color, scale, false, flipY, 0);
        }

        public void DrawScaledBatcher(int x, int y, int frameNumber, Surface destination, float scale, bool flipX, bool flipY, Color color)
        {
            // This overload always draws at depth 1.0.
            DrawScaledBatcher(x, y, 1.0f, frameNumber, scale, flipX, flipY, color);
        }

        /// <summary>
        /// Turns a draw point into a scaled destination rectangle from the frame's handle. For a
        /// 32x32 BottomCentre frame at (100, 200) with scale 2, handle (-16, 0) gives the
        /// destination (68, 136, 64, 64).
        /// </summary>
        public void DrawPrepare(int x, int y, int frameNumber, float scale, bool flipX, out Rectangle destrect, out Rectangle sourcerect)
        {
            Frame frame = GetFrame(frameNumber);

            // When flipped, the handle is mirrored about x. For the same frame, 100 - (-32) - 64 =
            // 68, so a centred handle lands on the same spot either way.
            if(flipX)
            {
                destrect = new Rectangle(x - (int)(frame.handle.X * scale) - (int)(frame.frame.Width * scale), y + (int)((frame.handle.Y - frame.frame.Height) * scale), (int)(frame.frame.Width * scale), (int)(frame.frame.Height * scale));
            }
            else
            {
                destrect = new Rectangle(x + (int)(frame.handle.X * scale), y + (int)((frame.handle.Y - frame.frame.Height) * scale), (int)(frame.frame.Width * scale), (int)(frame.frame.Height * scale));
            }

            sourcerect = frame.frame;

            // A source that starts at the right edge with a negative width samples right to left,
            // e.g. (64, 32, 32, 32) becomes (96, 32, -32, 32).
            if (flipX)
            {
                sourcerect.X += sourcerect.Width;
                sourcerect.Width = -sourcerect.Width;
            }
        }

        /// <summary>
        /// Recomputes the total of all frame durations, e.g. 4 frames of 66 ms give 264.
        /// </summary>
        public void DevUpdate()
        {
            mDuration = 0;
            foreach(Frame frame in mFrames)
            {
                mDuration += frame.duration;
            }
        }
    }
}
