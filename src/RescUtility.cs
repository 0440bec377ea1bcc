/*
 * Lists files in one directory, filtered by extension, and limits which types the binary formatter
 * may create when resource files are loaded.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using System.Drawing;

namespace UIResourceLibCS{
    class RescUtility
    {
        /// <summary>
        /// 取得文件图像文件
        /// </summary>
        /// <param name="strDir">目录</param>
        public static List<string> GetImageFileList(string strDir)
        {
            return GetFileList(strDir,"*.jpg|*.bmp|*.png");
        }

        /// <summary>
        /// 取得文件列表
        /// </summary>
        public static List<string> GetFileList(string strDir, string strFilter="")
        {
            // Returns the full paths of files directly in strDir, without entering subdirectories.
            // A missing directory gives an empty list, and an empty filter keeps every file.
            List<string> lstFiles = new List<string>();
            if (!Directory.Exists(strDir))
                return lstFiles;

            string[] fileFullPaths = Directory.GetFileSystemEntries(strDir);

            foreach (string fileFullPath in fileFullPaths)
            {

                if (!Directory.Exists(fileFullPath))
                {
                    if (!string.IsNullOrEmpty(strFilter))
                    {
                        string strExt = System.IO.Path.GetExtension(fileFullPath);
                        strExt = strExt.ToLower();

                        if (string.IsNullOrEmpty(strExt))
                            continue;

                        strFilter = strFilter.ToLower();
                        // The lowercased extension is searched for as plain text inside the
                        // filter, so its "*." and "|" are not parsed. ".PNG" becomes ".png", is
                        // found in "*.jpg|*.bmp|*.png" and kept, while ".txt" is not found and is
                        // skipped. When a filter is given, files without an extension are skipped.
                        if (strFilter.IndexOf(strExt) < 0)
                        {
                            continue;
                        }
                    }
                    lstFiles.Add(fileFullPath);
                }
            }
            return lstFiles;
        }

    }

    /// <summary>
    /// 限制反序列化时允许的类型
    /// </summary>
    sealed class RescSerializationBinder : SerializationBinder
    {
        private static readonly Type[] s_allowedTypes = new Type[]
        {
            typeof(ResourceData),
            typeof(ImageData),
            typeof(Bitmap),
            typeof(System.Drawing.Imaging.Metafile)
        };

        public override Type BindToType(string assemblyName, string typeName)
        {
            // Allows only the listed types, compared by full type name with the assembly name
            // ignored; any other type stops deserialization with a SerializationException. The
            // resource subclasses are absent because the containers store them as type-name
            // strings and create them themselves.
            foreach (Type type in s_allowedTypes)
            {
                if (type.FullName == typeName)
                    return type;
            }
            throw new SerializationException("Type not allowed: " + typeName);
        }
    }
}
