/*
 * Turns a comma-separated embedded resource into a list of objects. The first line is a header of
 * column names, and each later line becomes one new TDefintion. Each property declared on that
 * type is filled from the column with exactly the same name, converted to int, double, double? or
 * bool, or otherwise assigned as the raw string. All the work runs synchronously, and the result
 * is returned as an already-completed task.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Velledex.DeltaVMobile.CannedData
{
    [DefaultRegistration]
    public class CannedDataDefinitionReader
    {
        /// <summary>
        /// GetManifestResourceStream returns null for an unknown resource name, and the
        /// StreamReader constructor then throws. The name must therefore match an embedded resource
        /// exactly.
        /// </summary>
        public Task<List<TDefintion>> ImportCannedDataDefinitionAsync<TDefintion>(Assembly assembly, string fileName) where TDefintion: new()
        {
            var definitions = new List<TDefintion>();

            using (var stream = assembly.GetManifestResourceStream(fileName))
            {
                using (var reader = new StreamReader(stream))
                {
                    var type = typeof(TDefintion).GetTypeInfo();
                    // DeclaredProperties covers only the properties declared on TDefintion itself,
                    // so inherited properties are never filled.
                    var properties = type.DeclaredProperties;

                    string line;
                    // Header and rows are split on every comma with no quoting support, so a value
                    // containing a comma shifts all later columns. Column names are compared
                    // ordinally and case-sensitively.
                    var columns = reader.ReadLine().Split(',');

                    while ((line = reader.ReadLine()) != null)
                    {
                        var definition = new TDefintion();
                        // Each row needs at least as many fields as the highest matched column
                        // index, or rowData[i] throws.
                        var rowData = line.Split(',');

                        foreach (var property in properties)
                        {
                            // The first column whose name matches wins. The breaks stop the scan,
                            // so a duplicate header name is ignored.
                            for (int i = 0; i < columns.Length; i++)
                            {
                                if (columns[i].Equals(property.Name))
                                {
                                    double defaultDouble = 0.00;

                                    var propertyData = rowData[i];

                                    if (property.PropertyType == typeof(int))
                                    {
                                        // An empty cell sets 0. The break leaves the column loop
                                        // just as the break at the end of the block does.
                                        if (propertyData.Equals(string.Empty))
                                        {
                                            property.SetValue(definition, 0);
                                            break;
                                        }

                                        // int.Parse uses the current culture and throws on any
                                        // non-numeric text.
                                        var value = int.Parse(propertyData);
                                        property.SetValue(definition, value);
                                    }

                                    else if (property.PropertyType == typeof(double))
                                    {
                                        if (propertyData.Equals(string.Empty))
                                        {
                                            property.SetValue(definition, defaultDouble);
                                            break;
                                        }

                                        // Unlike the int and bool paths, bad text does not throw
                                        // here; the helper returns 0.
                                        var value = ParseStringToUSLocaleDecimal(propertyData);
                                        property.SetValue(definition, value);
                                    }
                                    else if (property.PropertyType == typeof(double?))
                                    {
                                        if (propertyData.Equals(string.Empty))
                                        {
                                            // An empty cell for a nullable double becomes 0.0, not
                                            // null.
                                            property.SetValue(definition, defaultDouble);
                                            break;
                                        }

                                        var value = ParseStringToUSLocaleDecimal(propertyData);
                                        property.SetValue(definition, value);
                                    }
                                    else if (property.PropertyType == typeof(bool))
                                    {
                                        if (propertyData.Equals(string.Empty))
                                        {
                                            property.SetValue(definition, false);
                                            break;
                                        }

                                        // bool.Parse accepts "true" or "false" in any case,
                                        // ignoring surrounding whitespace, and throws on anything
                                        // else such as "1".
                                        var value = bool.Parse(propertyData);
                                        property.SetValue(definition, value);
                                    }
                                    else
                                    {
                                        // Every other property type receives the raw string, so
                                        // SetValue throws unless the property accepts a string.
                                        property.SetValue(definition, propertyData);
                                    }

                                    break;
                                }
                            }
                        }

                        definitions.Add(definition);
                    }
                    return Task.FromResult(definitions);
                }
            }
        }

        /// <summary>
        /// The return value of TryParse is ignored. On failure the out value is 0, so "abc" yields
        /// 0. With NumberStyles.Any and en-US, "1,234.5" yields 1234.5.
        /// </summary>
        public static double ParseStringToUSLocaleDecimal(string value)
        {
            double result;
            double.TryParse(value, NumberStyles.Any, new CultureInfo("en-US"), out result);
            return result;
        }
    }
}
