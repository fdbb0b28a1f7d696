/*
 * Base for XML-backed data: Parse feeds each direct child element to the subclass's ParseNode, and
 * the XML constructor runs Parse immediately.
 */
#region U3D
using System.Xml.Linq;
#endregion

namespace Data
{
    public abstract class DataBase
    {
        #region Constructors

        public DataBase()
        {
        }

        public DataBase(XElement xml)
        {
            // This virtual call runs the subclass override before the subclass constructor body
            // executes.
            Parse(xml);
        }
        #endregion

        #region Methods

        public virtual void Parse(XElement xml)
        {
            // Only direct children are visited. Deeper elements are read only when a ParseNode or
            // Parse override handles them itself.
            foreach (XElement xnItem in xml.Elements())
            {
               ParseNode(xnItem);
            }
        }

        public abstract void ParseNode(XElement xml);
        #endregion
    }
}
