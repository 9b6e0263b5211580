/*
 * Holds one animation frame's source rectangle, handle, duration, movement rectangle and four
 * utility rectangles, and writes them to or reads them from XML. Serialise appends a frame element
 * with attributes and rectangle children; Deserialise reads the same layout, so their element and
 * attribute names must stay in step.
 */
namespace Jalromex.Animationery
{
    using System.Drawing;
    using System.Xml;
    using Jalromex.Maths;

    // one frame of an animation: where it is cut from the texture, where it is drawn from, how long it shows
    public class Frame
    {
        public const int numUtilityRects = 4;

        public int duration = 0;                // ms
        public Rectangle frame;                 // source rect in the texture
        public Vector2i handle;                 // offset of the frame's bottom left corner from the draw position
        public Rectangle movement;
        public Rectangle[] rects = new Rectangle[numUtilityRects];

        public void CopyFrom(Frame other)
        {
            duration = other.duration;
            frame = other.frame;
            handle = other.handle;
            movement = other.movement;
            // The rectangles are copied into this frame's own array, so later changes to the other
            // frame's array do not reach this one.
            other.rects.CopyTo(rects, 0);
        }

        // appends a <frame> element to the document's root element
        public void Serialise(XmlDocument doc)
        {
            XmlElement element = doc.CreateElement("frame");
            // Appended to the root, so the document must already have a document element;
            // successive frames become siblings under it.
            doc.DocumentElement.AppendChild(element);

            element.SetAttribute("duration", duration.ToString());
            element.SetAttribute("handlex", handle.X.ToString());
            element.SetAttribute("handley", handle.Y.ToString());
            element.AppendChild(RectElement(doc, "source", frame));
            element.AppendChild(RectElement(doc, "movement", movement));

            // All four utility rectangles are written as rect elements, in array order.
            foreach (Rectangle r in rects)
            {
                element.AppendChild(RectElement(doc, "rect", r));
            }
        }

        public void Deserialise(XmlElement elem)
        {
            duration = int.Parse(elem.GetAttribute("duration"));
            handle = new Vector2i(int.Parse(elem.GetAttribute("handlex")), int.Parse(elem.GetAttribute("handley")));
            // GetElementsByTagName searches all descendants and the first source and movement
            // found are taken.
            frame = ReadRect((XmlElement)elem.GetElementsByTagName("source")[0]);
            movement = ReadRect((XmlElement)elem.GetElementsByTagName("movement")[0]);

            XmlNodeList nodes = elem.GetElementsByTagName("rect");
            // Exactly numUtilityRects rect elements are read in document order; with fewer,
            // nodes[i] is null and ReadRect throws.
            for (int i = 0; i < numUtilityRects; i++)
            {
                rects[i] = ReadRect((XmlElement)nodes[i]);
            }
        }

        static XmlElement RectElement(XmlDocument doc, string name, Rectangle r)
        {
            XmlElement element = doc.CreateElement(name);
            element.SetAttribute("x", r.X.ToString());
            element.SetAttribute("y", r.Y.ToString());
            element.SetAttribute("width", r.Width.ToString());
            element.SetAttribute("height", r.Height.ToString());
            return element;
        }

        static Rectangle ReadRect(XmlElement elem)
        {
            // Each value goes through int.Parse, so a missing or non-numeric attribute throws.
            return new Rectangle(int.Parse(elem.GetAttribute("x")), int.Parse(elem.GetAttribute("y")),
                                 int.Parse(elem.GetAttribute("width")), int.Parse(elem.GetAttribute("height")));
        }
    }
}
