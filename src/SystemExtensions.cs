/*
 * Formats and parses the game's money amounts, naming large numbers from Million to Decillion, and
 * supplies a Dictionary that XmlSerializer can write and read as item, key and value elements.
 * MakeString and TryExtendedParse share the name and power tables, so a value written by one reads
 * back through the other, to within the two decimals shown.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace SystemExtensions
{
    public static class StringExtensions
    {
        private static readonly string[] numberNames =
        {
            "Million", "Billion", "Trillion", "Quadrillion", "Quintillion",
            "Sextillion", "Septillion", "Octillion", "Nonillion", "Decillion"
        };

        /// <summary>
        /// Each power matches the name at the same index in numberNames.
        /// </summary>
        private static readonly double[] numberPowers = { 1e6, 1e9, 1e12, 1e15, 1e18, 1e21, 1e24, 1e27, 1e30, 1e33 };

        public static string MakeString(this double value)
        {
            double absolute = Math.Abs(value);
            if (absolute < numberPowers[0])
            {
                // Below a million, values get two decimals with thousands separators: 1234.5 gives
                // "1,234.50".
                return value.ToString("N2", CultureInfo.InvariantCulture);
            }
            // The search steps down from the largest power to the first one not above the value:
            // 2,500,000,000 picks 1e9 and prints "2.50 Billion". Values past 1e33 stay in
            // Decillions, and negative values keep their sign, since only the size picks the name.
            int index = numberPowers.Length - 1;
            while (index > 0 && absolute < numberPowers[index])
            {
                index--;
            }
            return (value / numberPowers[index]).ToString("N2", CultureInfo.InvariantCulture) + " " + numberNames[index];
        }

        public static int CountLines(this string s)
        {
            // This counts the newline characters plus one, so an empty string counts as one line.
            return s.Split('\n').Length;
        }

        /// <summary>
        /// Reads plain numbers, with '$' and thousands separators, and what MakeString writes.
        /// </summary>
        public static bool TryExtendedParse(this string s, ref double result)
        {
            string text = s.Replace("$", string.Empty).Trim();
            string exponent = string.Empty;
            // A suffix is matched without regard to case and cut off, so "$2.50 billion" leaves
            // "2.50" with the exponent E9.
            for (int i = 0; i < numberNames.Length; i++)
            {
                if (text.EndsWith(numberNames[i], StringComparison.OrdinalIgnoreCase))
                {
                    // "1.23E6" is read exactly, where 1.23 * 1e6 could fall short of a cent.
                    exponent = "E" + (6 + 3 * i);
                    text = text.Substring(0, text.Length - numberNames[i].Length).Trim();
                    break;
                }
            }
            double parsed;
            // NumberStyles.Number admits a sign, surrounding spaces and thousands separators; on
            // failure, result keeps its old value.
            if (!double.TryParse(text + exponent, NumberStyles.Number | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out parsed))
            {
                return false;
            }
            result = parsed;
            return true;
        }
    }

    /// <summary>
    /// The dictionary is written as one item element per pair holding key and value elements, each
    /// serialized with its type's own XmlSerializer.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            bool wasEmpty = reader.IsEmptyElement;
            // An empty element has no content or end tag, so after reading past it there is
            // nothing more to consume.
            reader.Read();
            if (wasEmpty)
            {
                return;
            }
            reader.MoveToContent();
            while (reader.NodeType != XmlNodeType.EndElement)
            {
                reader.ReadStartElement("item");
                reader.ReadStartElement("key");
                TKey key = (TKey)keySerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadStartElement("value");
                TValue value = (TValue)valueSerializer.Deserialize(reader);
                reader.ReadEndElement();
                reader.ReadEndElement();
                // Add throws on a repeated key, and entries already in the dictionary are kept.
                Add(key, value);
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        /// <summary>
        /// Only the items are written; the enclosing element comes from the caller, as
        /// IXmlSerializable has it.
        /// </summary>
        public void WriteXml(XmlWriter writer)
        {
            XmlSerializer keySerializer = new XmlSerializer(typeof(TKey));
            XmlSerializer valueSerializer = new XmlSerializer(typeof(TValue));
            XmlSerializerNamespaces namespaces = new XmlSerializerNamespaces();
            // The empty namespace mapping keeps the serializers from adding namespace declarations
            // to each key and value.
            namespaces.Add(string.Empty, string.Empty);
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("item");
                writer.WriteStartElement("key");
                keySerializer.Serialize(writer, pair.Key, namespaces);
                writer.WriteEndElement();
                writer.WriteStartElement("value");
                valueSerializer.Serialize(writer, pair.Value, namespaces);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }
    }
}
