// Stand-in for AvalonDock's layout serializer: it reads the layout XML and reports each element
// that carries a ContentId; it restores no panes.
using System;
using System.IO;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class LayoutSerializationCallbackEventArgs : EventArgs
    {
        public LayoutSerializationCallbackEventArgs(string contentId)
        {
            ContentId = contentId;
        }

        public string ContentId { get; }
    }

    public class XmlLayoutSerializer
    {
        /// <summary>
        /// The manager is not changed: no pane is restored.
        /// </summary>
        public XmlLayoutSerializer(DockingManager manager)
        {
        }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Deserialize(TextReader reader)
        {
            foreach (XElement element in XDocument.Load(reader).Root.DescendantsAndSelf())
            {
                XAttribute contentId = element.Attribute("ContentId");
                if (contentId != null)
                {
                    LayoutSerializationCallback?.Invoke(this, new LayoutSerializationCallbackEventArgs(contentId.Value));
                }
            }
        }
    }
}
