/*
 * Holds the pieces that DynamicTypeBuilder passes to a CustomAttributeBuilder when it tags a
 * generated property: the attribute constructor, its arguments, and named properties with their
 * values. The attribute type is fixed at construction and has no setter, while the other four are
 * set afterwards.
 */
using System;
using System.Reflection;

namespace MelriTro.SharedInfra
{
    public class PropertyCustomAttributeBuilderInfo
    {
        private ConstructorInfo attributeConstructorInfo = null;
        private Object[] constructorParameters = null;
        private PropertyInfo[] properties = null;
        private Object[] propertyValues = null;
        private Type attributeType = null;
        public PropertyCustomAttributeBuilderInfo(Type attributeType)
        {
            this.attributeType = attributeType;
        }
        public ConstructorInfo AttributeConstructorInfo
        {
            get { return attributeConstructorInfo; }
            set { attributeConstructorInfo = value;  }
        }

        public Object[] ConstructorParameters
        {
            get { return constructorParameters; }
            set { constructorParameters = value; }
        }

        /// <summary>
        /// Paired by index with PropertyValues; CustomAttributeBuilder rejects the two arrays if
        /// their lengths differ.
        /// </summary>
        public PropertyInfo[] Properties
        {
            get { return properties; }
            set { properties = value; }
        }

        public Object[] PropertyValues
        {
            get { return propertyValues; }
            set { propertyValues = value; }
        }
        public Type AttributeType
        {
            get { return attributeType; }
        }
    }
}
