using System;
using System.Globalization;
using System.IO;
using System.Xml;
using Brimeto.PacificBay.Data.XBO;
using Xunit;

namespace Brimeto.Tests
{
    public class XBOTests
    {
        private const string SchemaXml =
            "<product type=\"object\">" +
            "<id type=\"uint16\"/><offset type=\"int8\"/><name type=\"string\"/><ratio type=\"double\"/>" +
            "<server type=\"object\"><demo type=\"bool\"/><minutes type=\"int32\"/></server>" +
            "</product>";

        private static XBOSchema ReadSchema()
        {
            var stream = new MemoryStream();
            Assert.Equal(XMLToXBOSchemaConverter.ResultType.Success,
                new XMLToXBOSchemaConverter().Convert(XmlReader.Create(new StringReader(SchemaXml)), stream));
            stream.Position = 0;
            Assert.True(new XBOSchemaReader().Read(stream, out XBOSchema schema));
            return schema;
        }

        private static XMLToXBODataConverter.ResultType ConvertData(string xml, XBOSchema schema, Stream stream)
        {
            return new XMLToXBODataConverter().Convert(XmlReader.Create(new StringReader(xml)), schema, stream);
        }

        [Fact]
        public void XmlSchemaAndDataConvertToXBOAndReadBack()
        {
            XBOSchema schema = ReadSchema();
            Assert.Equal(XBOSchema.ValueType.Int8Value, schema.ValueByName("product").Values.ValueByName("offset").Type);

            var stream = new MemoryStream();
            // A machine whose decimal separator is a comma still reads XML's dot.
            CultureInfo culture = CultureInfo.CurrentCulture;
            CultureInfo.CurrentCulture = new CultureInfo("de-DE");
            try
            {
                Assert.Equal(XMLToXBODataConverter.ResultType.Success, ConvertData(
                    "<product><id>4660</id><offset>-5</offset><name>rover</name><ratio>2.5</ratio><unknown>1</unknown>" +
                    "<server><demo>True</demo><minutes>-90000</minutes></server></product>", schema, stream));
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
            stream.Position = 0;

            Assert.True(new XBODataReader().Read(stream, schema, out XBODataSet values));
            XBODataSet product = values.ValueByName("product").Values;
            Assert.Equal(5, product.Count);
            Assert.Equal((ushort)4660, product.ValueByName("id").ToSpecifcValue<ushort>());
            Assert.Equal((sbyte)-5, product.ValueByName("offset").ToSpecifcValue<sbyte>());
            Assert.Equal("rover", product.ValueByName("name").ToSpecifcValue<string>());
            Assert.Equal(2.5, product.ValueByName("ratio").ToSpecifcValue<double>());
            XBODataSet server = product.ValueByName("server").Values;
            Assert.True(server.ValueByName("demo").ToSpecifcValue<bool>());
            Assert.Equal(-90000, server.ValueByName("minutes").ToSpecifcValue<int>());
        }

        [Fact]
        public void DataConverterKeepsTheSiblingRightAfterAnEmptyElement()
        {
            XBOSchema schema = ReadSchema();
            var stream = new MemoryStream();
            Assert.Equal(XMLToXBODataConverter.ResultType.Success, ConvertData("<product><name/><id>4660</id></product>", schema, stream));
            stream.Position = 0;

            Assert.True(new XBODataReader().Read(stream, schema, out XBODataSet values));
            XBODataSet product = values.ValueByName("product").Values;
            Assert.Equal(2, product.Count);
            Assert.Equal((ushort)4660, product.ValueByName("id").ToSpecifcValue<ushort>());
        }

        [Theory]
        [InlineData("<product><id>70000</id></product>")]
        [InlineData("<product><server><demo>yes</demo></server></product>")]
        public void DataConverterRejectsValueThatDoesNotFitItsType(string xml)
        {
            Assert.Equal(XMLToXBODataConverter.ResultType.ValueFormatError, ConvertData(xml, ReadSchema(), new MemoryStream()));
        }

        [Fact]
        public void DataConverterRefusesAStringLongerThanItsOneByteCount()
        {
            string xml = "<product><name>" + new string('x', 256) + "</name></product>";

            Assert.Throws<ArgumentOutOfRangeException>(() => ConvertData(xml, ReadSchema(), new MemoryStream()));
        }

        [Fact]
        public void SchemaConverterRefusesAnObjectWithoutValues()
        {
            const string xml = "<product type=\"object\"><server type=\"object\"/><id type=\"uint16\"/></product>";

            Assert.Equal(XMLToXBOSchemaConverter.ResultType.XMLFormatError,
                new XMLToXBOSchemaConverter().Convert(XmlReader.Create(new StringReader(xml)), new MemoryStream()));
        }

        [Fact]
        public void DataReaderRefusesTruncatedData()
        {
            XBOSchema schema = ReadSchema();
            var stream = new MemoryStream();
            ConvertData("<product><id>1</id></product>", schema, stream);
            var truncated = new MemoryStream(stream.ToArray(), 0, (int)stream.Length - 1);

            Assert.False(new XBODataReader().Read(truncated, schema, out XBODataSet values));
            Assert.Null(values);
        }
    }
}
