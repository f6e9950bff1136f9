// Stand-in for Microsoft's XmlSampleGenerator (Microsoft.Xml.XMLGen): not that product; only the members this code base calls.
// Writes one sample instance of a global element of a schema set: every declared element and
// attribute once (a repeating element up to MaxThreshold times), values of the simple types.
using System;
using System.Linq;
using System.Xml;
using System.Xml.Schema;

namespace Microsoft.Xml.XMLGen
{
    public class XmlSampleGenerator
    {
        private const int MaxDepth = 32;
        private readonly XmlSchemaSet schemas;
        private readonly XmlQualifiedName rootElement;

        public XmlSampleGenerator(XmlSchemaSet schemas, XmlQualifiedName rootElement)
        {
            this.schemas = schemas;
            this.rootElement = rootElement;
        }

        /// <summary>How many times an element that may repeat is written.</summary>
        public int MaxThreshold { get; set; } = 5;

        /// <summary>How many items a value of a list type holds.</summary>
        public int ListLength { get; set; } = 3;

        public void WriteXml(XmlWriter writer)
        {
            schemas.Compile();
            XmlSchemaElement root = schemas.GlobalElements[rootElement] as XmlSchemaElement;
            if (root == null)
                throw new ArgumentException("No global element " + rootElement + " in the schema set.");
            WriteElement(writer, root, 0);
        }

        private void WriteElement(XmlWriter writer, XmlSchemaElement element, int depth)
        {
            writer.WriteStartElement(element.QualifiedName.Name, element.QualifiedName.Namespace);
            XmlSchemaComplexType complexType = element.ElementSchemaType as XmlSchemaComplexType;
            if (complexType == null)
            {
                writer.WriteString(element.FixedValue ?? element.DefaultValue ?? SampleValue(element.ElementSchemaType as XmlSchemaSimpleType, element.ElementSchemaType.Datatype));
            }
            else
            {
                foreach (XmlSchemaAttribute attribute in complexType.AttributeUses.Values)
                {
                    if (attribute.Use == XmlSchemaUse.Prohibited) continue;
                    writer.WriteAttributeString(attribute.QualifiedName.Name, attribute.QualifiedName.Namespace,
                        attribute.FixedValue ?? attribute.DefaultValue ?? SampleValue(attribute.AttributeSchemaType, attribute.AttributeSchemaType.Datatype));
                }
                if (complexType.ContentType == XmlSchemaContentType.TextOnly)
                    writer.WriteString(SampleValue(null, complexType.Datatype));
                else if (depth < MaxDepth)
                    WriteParticle(writer, complexType.ContentTypeParticle, depth + 1);
            }
            writer.WriteEndElement();
        }

        private void WriteParticle(XmlWriter writer, XmlSchemaParticle particle, int depth)
        {
            int count = particle.MaxOccurs > 1 ? Math.Max(1, Math.Min(MaxThreshold, (int)Math.Min(particle.MaxOccurs, int.MaxValue))) : 1;
            for (int i = 0; i < count; i++)
            {
                if (particle is XmlSchemaElement element)
                    WriteElement(writer, element, depth);
                else if (particle is XmlSchemaChoice choice)
                {
                    if (choice.Items.Count > 0) WriteParticle(writer, (XmlSchemaParticle)choice.Items[0], depth);
                }
                else if (particle is XmlSchemaGroupBase group)
                {
                    foreach (XmlSchemaParticle item in group.Items) WriteParticle(writer, item, depth);
                }
            }
        }

        private string SampleValue(XmlSchemaSimpleType simpleType, XmlSchemaDatatype datatype)
        {
            if (simpleType?.Content is XmlSchemaSimpleTypeRestriction restriction)
            {
                XmlSchemaEnumerationFacet first = restriction.Facets.OfType<XmlSchemaEnumerationFacet>().FirstOrDefault();
                if (first != null) return first.Value;
            }
            if (datatype == null) return "";
            if (datatype.Variety == XmlSchemaDatatypeVariety.List)
                return string.Join(" ", Enumerable.Repeat("item", Math.Max(1, ListLength)));
            switch (datatype.TypeCode)
            {
                case XmlTypeCode.Boolean: return "true";
                case XmlTypeCode.Decimal: case XmlTypeCode.Float: case XmlTypeCode.Double:
                case XmlTypeCode.Integer: case XmlTypeCode.NonNegativeInteger: case XmlTypeCode.Long:
                case XmlTypeCode.Int: case XmlTypeCode.Short: case XmlTypeCode.Byte: case XmlTypeCode.UnsignedLong:
                case XmlTypeCode.UnsignedInt: case XmlTypeCode.UnsignedShort: case XmlTypeCode.UnsignedByte:
                    return "0";
                case XmlTypeCode.PositiveInteger: return "1";
                case XmlTypeCode.NegativeInteger: case XmlTypeCode.NonPositiveInteger: return "-1";
                case XmlTypeCode.DateTime: return "2000-01-01T00:00:00";
                case XmlTypeCode.Date: return "2000-01-01";
                case XmlTypeCode.Time: return "00:00:00";
                // Strings and other types not listed above get an empty value here, while the real
                // generator writes non-empty sample text for them.
                default: return "";
            }
        }
    }
}
