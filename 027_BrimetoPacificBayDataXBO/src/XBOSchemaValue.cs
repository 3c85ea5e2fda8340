/*
 * Describes one schema entry: the ushort index that data records use to refer to it, its name, its
 * type, the element type for arrays, and the nested schema for objects. The shorter constructors
 * default the element type to None and the nested schema to null. Only entries built with a schema
 * argument therefore have a non-null Values.
 */
namespace Brimeto.PacificBay.Data.XBO
{
    public class XBOSchemaValue
    {
        public ushort Index { get; private set; }
        public string Name { get; private set; }
        public XBOSchema.ValueType Type { get; private set; }
        public XBOSchema.ValueType ArrayType { get; private set; }
        public XBOSchema Values { get; private set; }

        public XBOSchemaValue(ushort valueIndex, string valueName, XBOSchema.ValueType valueType) : this(valueIndex, valueName, valueType, XBOSchema.ValueType.None, null)
        {
        }

        public XBOSchemaValue(ushort valueIndex, string valueName, XBOSchema.ValueType valueType, XBOSchema.ValueType arrayType) : this(valueIndex, valueName, valueType, arrayType, null)
        {
        }

        public XBOSchemaValue(ushort valueIndex, string valueName, XBOSchema.ValueType valueType, XBOSchema values) : this(valueIndex, valueName, valueType, XBOSchema.ValueType.None, values)
        {
        }

        public XBOSchemaValue(ushort valueIndex, string valueName, XBOSchema.ValueType valueType, XBOSchema.ValueType arrayType, XBOSchema values)
        {
            this.Index = valueIndex;
            this.Name = valueName;
            this.Type = valueType;
            this.ArrayType = arrayType;
            this.Values = values;
        }
    }
}
