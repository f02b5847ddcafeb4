/*
 * Turns XML text, a stream or an existing XmlReader into an object of the requested class via
 * XmlSerializer. The string and stream overloads wrap their input in an XmlTextReader with
 * XmlResolver cleared, so external entities and DTDs are not resolved, then hand it to the
 * XmlReader overload. Failures do not propagate: that overload returns null instead.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace LaserScanLib.Util
{
    public class Deserializer
    {
        public T Deserialize<T>(string xmlString) where T : class
        {
            if (xmlString == null)
                throw new ArgumentNullException();

            StringReader stringReader = new StringReader(xmlString);
            XmlTextReader xmlReader = new XmlTextReader(stringReader);
            xmlReader.XmlResolver = null;

            return Deserialize<T>(xmlReader);
        }

        public T Deserialize<T>(Stream stream) where T : class
        {
            if (stream == null)
                throw new ArgumentNullException();

            XmlTextReader xmlReader = new XmlTextReader(stream);
            xmlReader.XmlResolver = null;

            return Deserialize<T>(xmlReader);
        }

        /// <summary>
        /// Null input throws ArgumentNullException before any parsing starts.
        /// </summary>
        public T Deserialize<T>(XmlReader xmlReader) where T : class
        {
            if (xmlReader == null)
                throw new ArgumentNullException();

            T result = null;

            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(T));
                // The attached handlers are empty, so unknown nodes, elements and attributes are
                // passed over without any action.
                xs.UnknownNode += new XmlNodeEventHandler(serializer_UnknownNode);
                xs.UnknownElement += new XmlElementEventHandler(serializer_UnknownElement);
                xs.UnknownAttribute += new XmlAttributeEventHandler(serializer_UnknownAttribute);
                xs.UnreferencedObject += new UnreferencedObjectEventHandler(serializer_UnreferencedObject);

                // The as cast gives null if the deserialized object is not a T.
                result = xs.Deserialize(xmlReader) as T;
            }
            catch (Exception ex)
            {
                // Any exception leaves result null; if a debugger is attached, it stops here
                // first.
                if (Debugger.IsAttached)
                    Debugger.Break();

                Exception inner = ex;
                do
                {
                    inner = inner.InnerException;
                } while (inner != null);
            }

            return result;
        }

        void serializer_UnknownNode(object sender, XmlNodeEventArgs e)
        {
        }

        void serializer_UnknownElement(object sender, XmlElementEventArgs e)
        {
        }

        void serializer_UnknownAttribute(object sender, XmlAttributeEventArgs e)
        {
        }

        void serializer_UnreferencedObject(object sender, UnreferencedObjectEventArgs e)
        {
        }
    }
}
