/*
 * Finds attributes of a given type on a class's public properties, returning either the attribute
 * objects or the names of the properties carrying them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace VELTARIX.OPEN.SearchServices.Repository
{
    public static class ReflectionClass
    {
        public static IEnumerable<object> GetFacetPropertyAttributesOfClassHavingAttribute(Type type, Type attributeType)
        {
            // Properties are listed eagerly, but GetCustomAttributes, including inherited
            // attributes, runs only when the result is enumerated.
            var properties = type.GetProperties().ToList();
            var propertiesWithAttributes = properties.Select(propertyInfo => new
            {
                propertyInfo,
                attributes = propertyInfo.GetCustomAttributes(attributeType, true).ToList()
            });

            return propertiesWithAttributes.SelectMany(i => i.attributes, (i, attribute) => attribute);
        }

        public static IEnumerable<string> GetPropertyNamesOfClassHavingAttribute(Type type, Type attributeType)
        {
            var properties = type.GetProperties().ToList();
            var propertiesWithAttributes = properties.Select(propertyInfo => new
            {
                propertyInfo,
                attributes = propertyInfo.GetCustomAttributes(attributeType, true).ToList()
            });

            // One name is returned per matching attribute, so a property with two appears twice
            // and one with none is skipped.
            return propertiesWithAttributes.SelectMany(i => i.attributes, (i, attribute) => i.propertyInfo.Name);
        }
    }
}
