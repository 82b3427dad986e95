using System.Collections.Generic;
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using Microsoft.Win32;

using System.IO;
using System.Diagnostics;

namespace Syvadex.Util
{
    public static class Tool
    {
        /// <summary>
        /// Returns the install folder of the first entry whose display name starts with name, or an
        /// empty string when none does. Entries missing either DisplayName or InstallLocation are
        /// skipped. When two subkeys share a display name, the one read first is kept. The prefix
        /// test walks the dictionary's enumeration order, so with several matches, e.g. "Tool"
        /// against "Tool A" and "Tool B", the prefix alone does not decide which path is returned.
        /// </summary>
        public static string GetSoftwarePath(string name, bool is_x86 = false)
        {
            string result = "";

            // Only the one chosen hive is added, so the loop over regis runs once.
            List<RegistryKey> regis = new List<RegistryKey>();
            RegistryKey hklm = Registry.LocalMachine;
            // A 64-bit OS opens the 64-bit registry view with is_x86 false and the 32-bit view with
            // is_x86 true; otherwise the process's default view is used.
            if (Environment.Is64BitOperatingSystem)
            {
                hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is_x86 ? RegistryView.Registry32 : RegistryView.Registry64);
            }
            regis.Add(hklm);

            Dictionary<string, string> nameAndLocation = new Dictionary<string, string>();
            var uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            foreach (var item in regis)
            {
                using (var rk = item.OpenSubKey(uninstallKey, false))
                {
                    // A missing Uninstall key yields no entries instead of an error.
                    if (rk == null || rk.GetSubKeyNames() == null)
                        continue;
                    foreach (var skName in rk.GetSubKeyNames())
                    {
                        using (var sk = rk.OpenSubKey(skName, false))
                        {
                            if (sk == null)
                                continue;
                            // The GetValue default turns an absent value into an empty string, so
                            // the emptiness test below covers both absent and blank values.
                            var displayName = sk.GetValue("DisplayName", string.Empty).ToString();
                            var installLocation = sk.GetValue("InstallLocation", string.Empty).ToString();
                            if (!string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(installLocation) && !nameAndLocation.ContainsKey(displayName))
                            {
                                nameAndLocation.Add(displayName, installLocation);
                            }
                        }
                    }
                }
            }

            if (nameAndLocation.Count > 0)
            {
                foreach (string key in nameAndLocation.Keys)
                {
                    // StartsWith(string) compares case-sensitively under the current culture; a
                    // null name throws here once any entry exists.
                    if (key.StartsWith(name))
                    {
                        result = nameAndLocation[key];
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Performs the same registry scan as GetSoftwarePath but keeps every entry whose display
        /// name starts with name. The result is an empty map, not null, when nothing matches.
        /// </summary>
        public static Dictionary<string, string> GetSoftwareMap(string name, bool is_x86 = false)
        {
            List<RegistryKey> regis = new List<RegistryKey>();
            RegistryKey hklm = Registry.LocalMachine;
            if (Environment.Is64BitOperatingSystem)
            {
                hklm = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, is_x86 ? RegistryView.Registry32 : RegistryView.Registry64);
            }
            regis.Add(hklm);

            Dictionary<string, string> nameAndLocation = new Dictionary<string, string>();
            var uninstallKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Uninstall";
            foreach (var item in regis)
            {
                using (var rk = item.OpenSubKey(uninstallKey, false))
                {
                    if (rk == null || rk.GetSubKeyNames() == null)
                        continue;
                    foreach (var skName in rk.GetSubKeyNames())
                    {
                        using (var sk = rk.OpenSubKey(skName, false))
                        {
                            if (sk == null)
                                continue;
                            var displayName = sk.GetValue("DisplayName", string.Empty).ToString();
                            var installLocation = sk.GetValue("InstallLocation", string.Empty).ToString();
                            // Duplicates are tested before the prefix, so the first subkey with a
                            // given display name decides that name's location.
                            if (!string.IsNullOrEmpty(displayName) && !string.IsNullOrEmpty(installLocation) && !nameAndLocation.ContainsKey(displayName))
                            {
                                if (displayName.StartsWith(name))
                                {
                                    nameAndLocation.Add(displayName, installLocation);
                                }
                            }
                        }
                    }
                }
            }

            return nameAndLocation;
        }

        /// <summary>
        /// Linear search returning the zero-based position of the first element for which predicate
        /// is true, or -1. For example, {"a","b","c"} with s =&gt; s == "b" gives 1. Count() and
        /// ElementAt are evaluated on every pass: arrays and lists answer them by index, while
        /// other sequences are enumerated again.
        /// </summary>
        public static int IndexOf<TSource>(this IEnumerable<TSource> source, Func<TSource, bool> predicate)
        {
            int iRet = -1;
            for (int i = 0; i < source.Count(); i++)
            {
                if (predicate.Invoke(source.ElementAt(i)))
                {
                    iRet = i;
                    break;
                }
            }
            return iRet;
        }

        /// <summary>
        /// Copies each public field of source into the same-named public field of des when both
        /// fields have the same full type name; fields found on only one side, or with different
        /// types, are left alone. Names in skipFieldNames are matched exactly and case-sensitively,
        /// and null or empty entries never match. Values are assigned as they are, so
        /// reference-typed fields end up shared by both objects. An exception stops the copy
        /// part-way and is only logged, and fields copied before it stay copied.
        /// </summary>
        public static void TryCopyFiledsValue(this object source, object des, params string[] skipFieldNames)
        {
            if (source == null || des == null)
            {
                return;
            }

            try
            {
                Type sourceType = source.GetType();
                Type desType = des.GetType();
                // GetFields() without binding flags returns public fields only, so non-public
                // state is never copied.
                FieldInfo[] fis = sourceType.GetFields();
                if (fis != null && fis.Length > 0)
                {
                    foreach (FieldInfo fi in fis)
                    {
                        string name = fi.Name;
                        int index = -1;
                        if (skipFieldNames != null && skipFieldNames.Length > 0)
                        {
                            index = IndexOf(skipFieldNames, s => !string.IsNullOrEmpty(s) && name.Equals(s));
                        }
                        if (fi == null || !fi.IsPublic || index >= 0)
                        {
                            continue;
                        }

                        FieldInfo field2 = desType.GetField(name);
                        if (field2 == null || !field2.IsPublic || !field2.FieldType.FullName.Equals(fi.FieldType.FullName))
                        {
                            continue;
                        }

                        object value = fi.GetValue(source);
                        field2.SetValue(des, value);
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }
        }

        /// <summary>
        /// Reads the field first and writes fieldValue only when it differs, so true means a write
        /// actually happened. An equal value, a missing field or a type mismatch all return false
        /// and log a message. The read starts from default(TField), so for a reference TField the
        /// type check uses TField itself; e.g. TField object against a string field fails.
        /// </summary>
        public static bool TryUpdateFieldValue<TSource, TField>(this TSource source, string fieldName, TField fieldValue)
        {
            bool isOk = false;
            var value = default(TField);
            if (GetFieldValue<TSource, TField>(source, fieldName, ref value))
            {
                if (!object.Equals(value, fieldValue))
                {
                    isOk = SetFieldValue<TSource, TField>(source, fieldName, fieldValue);
                }
            }

            if (!isOk)
            {
                Console.WriteLine(fieldName + " TryUpdate fail");
            }
            return isOk;
        }

        public static bool TryUpdateFieldValueEx(this object source, string fieldName, object fieldValue)
        {
            bool isOk = false;
            // Seeding value with fieldValue makes the read's type check compare the field's type
            // with the new value's runtime type. A null fieldValue only matches a field declared
            // as object.
            object value = fieldValue;
            if (GetFieldValueEx(source, fieldName, ref value))
            {
                // object.Equals compares boxed values by value, so an unchanged int or string is
                // not rewritten.
                if (!object.Equals(value, fieldValue))
                {
                    isOk = SetFieldValueEx(source, fieldName, fieldValue);
                }
            }

            if (!isOk)
            {
                Console.WriteLine(fieldName + " TryUpdateEx fail");
            }
            return isOk;
        }

        public static bool GetFieldValue<TSource, TField>(this TSource source, string fieldName, ref TField value)
        {
            bool isOk = FieldValue<TSource, TField>(source, fieldName, ref value);
            if (!isOk)
            {
                Console.WriteLine(fieldName + " GetFieldValue fail");
            }
            return isOk;
        }

        public static bool GetFieldValueEx(object source, string fieldName, ref object value)
        {
            bool isOk = FieldValueEx(source, fieldName, ref value);
            if (!isOk)
            {
                Console.WriteLine(fieldName + " GetFieldValueEx fail");
            }
            return isOk;
        }

        public static bool SetFieldValue<TSource, TField>(TSource source, string fieldName, TField value)
        {
            bool isOk = FieldValue(source, fieldName, ref value, true);
            if (!isOk)
            {
                Console.WriteLine(fieldName + " SetFieldValue fail");
            }
            return isOk;
        }
        public static bool SetFieldValueEx(object source, string fieldName, object value)
        {
            bool isOk = FieldValueEx(source, fieldName, ref value, true);
            if (!isOk)
            {
                Console.WriteLine(fieldName + " SetFieldValueEx fail");
            }
            return isOk;
        }

        /// <summary>
        /// Shared worker for GetFieldValue and SetFieldValue. With isSet false it copies the field
        /// into value; with isSet true it writes value into the field. The field must be public and
        /// its type's full name must equal the value's type name exactly, so no widening or
        /// base-type assignment is accepted; e.g. an int value never matches a long field. A null
        /// source or empty fieldName returns false at once.
        /// </summary>
        public static bool FieldValue<TSource, TField>(TSource source, string fieldName, ref TField value, bool isSet = false)
        {
            bool isOk = false;
            if (source == null || string.IsNullOrEmpty(fieldName))
            {
                return isOk;
            }

            try
            {
                Type sourceType = typeof(TSource);
                Type sourceType2 = source.GetType();
                // When TSource is a base type, an interface or object, the runtime type is used so
                // that fields declared on the concrete class are found.
                if (!sourceType2.FullName.Equals(sourceType.FullName))
                {
                    sourceType = sourceType2;
                }
                FieldInfo fieldInfo = sourceType.GetField(fieldName);

                bool isHasInfo = fieldInfo == null ? false : true;
                Type valueType = typeof(TField);
                // A non-null value's runtime type takes precedence over TField, so a value typed
                // as object but holding an int matches an int field.
                if (value != null)
                {
                    valueType = value.GetType();
                }

                if (isHasInfo && fieldInfo.IsPublic && fieldInfo.FieldType.FullName.Equals(valueType.FullName))
                {
                    if (isSet)
                    {
                        fieldInfo.SetValue(source, value);
                    }
                    else
                    {
                        // The cast to TField follows the type-name check above, so the boxed field
                        // value has the runtime type that value was checked against.
                        value = (TField)fieldInfo.GetValue(source);
                    }
                    isOk = true;
                }
                else
                {
                    Console.WriteLine(string.Format("{0}:field info not match,fieldInfo {1} null", fieldName, isHasInfo ? "not" : "is"));
                    if (isHasInfo)
                    {
                        Console.WriteLine(string.Format("fieldInfo {0} Public,{1},{2}", fieldInfo.IsPublic ? "is" : "not", fieldInfo.FieldType.FullName, value.GetType().FullName));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }

            return isOk;
        }
        /// <summary>
        /// Untyped counterpart of FieldValue: the field is looked up on source's runtime type, and
        /// with a null value the only field type that can match is object.
        /// </summary>
        public static bool FieldValueEx(object source, string fieldName, ref object value, bool isSet = false)
        {
            bool isOk = false;
            if (source == null || string.IsNullOrEmpty(fieldName))
            {
                return isOk;
            }

            try
            {
                Type sourceType = source.GetType();
                FieldInfo fieldInfo = sourceType.GetField(fieldName);

                bool isHasInfo = fieldInfo == null ? false : true;
                Type valueType = typeof(object);
                if (value != null)
                {
                    valueType = value.GetType();
                }

                if (isHasInfo && fieldInfo.IsPublic && fieldInfo.FieldType.FullName.Equals(valueType.FullName))
                {
                    if (isSet)
                    {
                        fieldInfo.SetValue(source, value);
                    }
                    else
                    {
                        value = fieldInfo.GetValue(source);
                    }
                    isOk = true;
                }
                else
                {
                    Console.WriteLine(string.Format("FieldValueEx--> {0}:field info not match,fieldInfo {1} null", fieldName, isHasInfo ? "not" : "is"));
                    if (isHasInfo)
                    {
                        Console.WriteLine(string.Format("FieldValueEx--> fieldInfo {0} Public,{1},{2}", fieldInfo.IsPublic ? "is" : "not", fieldInfo.FieldType.FullName, value.GetType().FullName));
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.StackTrace);
            }

            return isOk;
        }

        /// <summary>
        /// Ensures a directory exists and reports whether it does afterwards. One trailing
        /// backslash is dropped, then the path's first backslash-separated segment must already
        /// exist. For "D:\logs\app\" that segment is "D:", so a missing drive returns false with no
        /// attempt to create. Directory.CreateDirectory builds any missing intermediate folders; a
        /// failure is logged, and the final Exists check decides the result. Null or empty input
        /// returns false.
        /// </summary>
        public static bool TryCreateDirectory(string DirPath)
        {
            bool isOk = false;
            string dstPath = DirPath;
            if (!string.IsNullOrEmpty(dstPath))
            {
                if (dstPath.EndsWith("\\"))
                {
                    dstPath = dstPath.Substring(0, dstPath.Length - 1);
                }
            }
            else
            {
                return false;
            }

            isOk = Directory.Exists(dstPath);
            if (!isOk)
            {
                // For a relative path such as "logs\app", the first segment is the folder "logs",
                // which must already exist.
                string[] temp = dstPath.Split('\\');
                isOk = Directory.Exists(temp[0]);
                if (!isOk)
                {
                    return isOk;
                }

                try
                {
                    Directory.CreateDirectory(dstPath);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.StackTrace);
                }
            }
            return Directory.Exists(dstPath);
        }

    }
}
