/*
 * Holds a list of resources read from a binary-serialized file and finds images in it by name.
 * ImageReader.LoadFromFile deserializes the file through RescSerializationBinder, and the
 * formatter then calls the protected constructor. That constructor reads a count and, for each
 * index, a type name, then creates that resource and lets it read its own keyed values.
 * GetObjectData writes the same layout, so both must agree on the "Count" and "Type{i}" keys. The
 * list owns its resources: Clear, Remove and Dispose dispose those they drop, including images
 * already handed out by GetImage.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.Reflection;
using System.IO;
using System.Drawing;

using System.Security.Permissions;

namespace UIResourceLibCS{
    /// <summary>
    /// 图片文件类
    /// </summary>
    [Serializable]
    public class ImageData : ISerializable
    {
        protected List<RescBase> m_lstResource = new List<RescBase>();

       public ImageData()
        { 
        }

        /// <summary>
        /// 取得图像
        /// </summary>
        /// <param name="strFileName">图像名称</param>
        /// <returns>图片对象</returns>
        public Image GetImage(string strFileName)
        {
            // Returns the first image resource whose FileName equals the argument ignoring case,
            // so "Logo" matches a stored "logo"; other resource kinds are skipped, and no match
            // gives null.
            foreach (RescBase node in m_lstResource)
            {
                string strName = strFileName.ToLower();
                string strNodeName = node.FileName.ToLower();
                if ((node is RescImage) && strName.Equals(strNodeName))
                    return ((RescImage)node).Img;
            }
            return null;
        }

        /// <summary>
        /// 从流加载数据
        /// </summary>
        protected ImageData(SerializationInfo info, StreamingContext context)
        {
            m_lstResource.Clear();

            int iCount = info.GetInt32("Count");

            string strTypeName;
            RescBase resc;
            for (int i = 0; i < iCount; ++i)
            {

                // Type key for index i: index 3 gives "Type3", the key GetObjectData filled with
                // that resource's full type name.
                string strName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", "Type", i);  
                strTypeName = info.GetString(strName);
                // The name must resolve to a type in this assembly that derives from RescBase, or
                // a SerializationException stops loading; CreateInstance also needs that type to
                // have a public parameterless constructor.
                Type rescType = Assembly.GetExecutingAssembly().GetType(strTypeName);
                if (rescType == null || !typeof(RescBase).IsAssignableFrom(rescType))
                    throw new SerializationException("Unknown resource type: " + strTypeName);
                resc = (RescBase)Activator.CreateInstance(rescType);
                // Each resource reads its own index-prefixed keys, such as "3FileName".
                resc.LoadFromStream(info, i);

                m_lstResource.Add(resc);
            }
        }

        /// <summary>
        /// 保存数据到流
        /// </summary>
        [SecurityPermissionAttribute(SecurityAction.Demand,
        SerializationFormatter = true)]
        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Count", m_lstResource.Count);
            int i = 0;
            foreach (RescBase node in m_lstResource)
            {
                // Tagging each resource with its type lets the constructor recreate the right
                // subclass; indexes run from 0 in list order.
                string strType = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", "Type", i); 
                info.AddValue(strType, node.GetType().FullName);
                
                node.SaveToStream(info, i);
                i++;
            }
        }

        public void Add(RescBase file)
        {
            m_lstResource.Add(file);
        }

        public void Clear()
        {
            int iCount = m_lstResource.Count;
            for (int i = 0; i < iCount; ++i)
            {
                m_lstResource[i].Dispose();
            }

            m_lstResource.Clear();
        }

        public void Remove(string strName)
        {
            // The match here is exact and case-sensitive, unlike GetImage. Only the first match is
            // removed and disposed, and returning right away keeps the loop from going on over the
            // changed list.
            foreach (RescBase node in m_lstResource)
            {
                if (strName.Equals(node.FileName))
                {
                    m_lstResource.Remove(node);
                    node.Dispose();
                    return;
                }
            }
        }

        public void Dispose()
        {
            Clear();
        }
    }

    /// <summary>
    /// 图片读取类
    /// </summary>
    public class ImageReader
    {
        public Image Img { get; set; }

        public ImageData LoadFromFile(string strFileName)
        {
            using (Stream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new RescSerializationBinder();
                return (ImageData)formatter.Deserialize(fs);
            }
        }

        /// <summary>
        /// 从二进制流中加载数据
        /// </summary>
        public void LoadFromStream(SerializationInfo info, int orderNumber)
        {
            string strName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", orderNumber, "Image");
            // Reads the image stored under "{n}Image", the key RescImage.SaveToStream writes for
            // resource n; for example, n = 0 reads "0Image".
            Img = (Image)info.GetValue(strName, typeof(Image));
        }

        public void Dispose()
        {
            if (Img != null)
            {
                Img.Dispose();
            }
        }
    }
}
