/*
 * Offers two reflection helpers: listing an object's public property names, and reading one
 * property's value by name. The second is an extension method on object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Reflection;

namespace Lib.Helpers {
    public static class ObjectHelper {
        public static List<string> GetPropertyBezeichnungen(object obj) {
            var list = new List<string>();
            // Names come from the object's runtime type, not its declared type, so a subclass also
            // lists its own properties. The order is whatever GetProperties returns.
            foreach (var pi in new List<PropertyInfo>(obj.GetType().GetProperties())) {
                list.Add(pi.Name);
            }

            return list;
        }

        /// <summary>
        /// Returns Value of the Property defined by propertyName.
        /// </summary>
        /// <param name="obj"></param>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        static public object GetValue(this object obj, string propertyName) {
            // The lookup is by exact name and follows the runtime type. An unknown name raises a
            // plain Exception carrying the name, rather than returning null, so callers can't tell
            // a missing property from a null value by checking the result.
            PropertyInfo prop = obj.GetType().GetProperty(propertyName);
            if (prop == null) {
                throw new Exception("object hat keine Eigenschaft '" + propertyName + "'");
            }

            return prop.GetValue(obj, null);
        }

    }
}
