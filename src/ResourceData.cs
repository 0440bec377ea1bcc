/*
 * Builds, saves and loads resource packages: a directory's images and .ini files are gathered into
 * a ResourceData, written with BinaryFormatter and read back through RescSerializationBinder. The
 * container uses the same keyed layout as ImageData: a "Count", then a "Type{i}" name for each
 * resource, whose own fields carry the index as a prefix. It adds index access, enumeration and a
 * lookup of the first configuration resource. Resources added to it belong to it and are disposed
 * by Clear, Remove and Dispose.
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
    /// 资源文件类
    /// </summary>
    [Serializable]
    public class ResourceData : ISerializable
    {
        protected List<RescBase> m_lstResource = new List<RescBase>();

        /// <summary>
        /// 资源文件列表长度
        /// </summary>
        public int Count
        {get{return m_lstResource.Count;}}

        /// <summary>
        /// 序号读取
        /// </summary>
        /// <param name="index">序号</param>
        public RescBase this[int index]
        {
            get 
            { 
                // An index that is negative or at least Count returns null instead of throwing.
                if((index<0)||(index>=m_lstResource.Count))
                    return null;
                return m_lstResource[index]; 
            }
        }

        /// <summary>
        /// 取得资源文件流
        /// </summary>
        public RescConfig GetConfigFileStream()
        {
            // Returns the first configuration resource in list order. CreateData adds
            // configuration files after all images, so the first .ini in the directory listing
            // wins.
            foreach (RescBase node in m_lstResource)
            {
                if (node is RescConfig)
                {
                    return (RescConfig)node;
                }
            }
            return null;
        }

        /// <summary>
        /// 取得图像
        /// </summary>
        /// <param name="strFileName">图像名称</param>
        /// <returns>图片对象</returns>
        public Image GetImage(string strFileName)
        {
            // Case-insensitive match on the name without its extension; the first image resource
            // to match wins, and null comes back when none does.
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
        /// 取得枚举类型
        /// </summary>
        public List<RescBase>.Enumerator GetEnumerator()
        {
            // Exposes the list's enumerator so callers can foreach over the container; adding or
            // removing resources during that loop makes the enumerator throw.
            return m_lstResource.GetEnumerator();
        }


       public ResourceData()
        { 
        }

        /// <summary>
        /// 从流加载数据
        /// </summary>
        protected ResourceData(SerializationInfo info, StreamingContext context)
        {
            // The field initializer has already run when the formatter calls this constructor, so
            // the list is new and empty here; a Count of 0 leaves it empty.
            m_lstResource.Clear();

            int iCount = info.GetInt32("Count");

            string strTypeName;
            RescBase resc;
            for(int i=0; i< iCount; ++i)
            {

                string strName = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", "Type", i);  
                strTypeName = info.GetString(strName);
                // Only types in this assembly that derive from RescBase are accepted; any other
                // name stops loading with a SerializationException.
                Type rescType = Assembly.GetExecutingAssembly().GetType(strTypeName);
                if (rescType == null || !typeof(RescBase).IsAssignableFrom(rescType))
                    throw new SerializationException("Unknown resource type: " + strTypeName);
                resc = (RescBase)Activator.CreateInstance(rescType);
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
                string strType = string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0}{1}", "Type", i); 
                // For an image at index 0 this writes "Type0" = "UIResourceLibCS.RescImage", and
                // the resource then adds "0Image", "0FileName" and "0FileExt".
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
            foreach (RescBase node in m_lstResource)
            {
                // Exact, case-sensitive match on FileName; only the first match is removed and
                // disposed.
                if( strName.Equals(node.FileName) )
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
    /// 资源文件数据读写
    /// </summary>
    public class ResourcesRW
    {
        /// <summary>
        /// 读取资源文件
        /// </summary>
        public ResourceData LoadFromFile(string strFileName)
        {
            using (Stream fs = new FileStream(strFileName, FileMode.Open, FileAccess.Read))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Binder = new RescSerializationBinder();
                // The binder limits which types the formatter creates; a file whose root object is
                // not a ResourceData, such as an ImageData, fails this cast.
                return (ResourceData)formatter.Deserialize(fs);
            }
        }

        /// <summary>
        /// 保存资源文件
        /// </summary>
        public void SaveToFile(string strFileName, ResourceData res )
        {
            // FileMode.Create replaces an existing file; writing needs no binder.
            using (Stream fs = new FileStream(strFileName, FileMode.Create, FileAccess.Write))
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(fs, res); 
            }
        }

        /// <summary>
        /// 创建资源
        /// </summary>
        public ResourceData CreateData(string strDir)
        {
            ResourceData res = new ResourceData();

            // Images are added first, so they take the lowest indexes and the .ini files follow.
            List<string> lstFiles = RescUtility.GetImageFileList(strDir);
            foreach (string strFile in lstFiles)
            {
                RescImage node = new RescImage();
                node.FileName = Path.GetFileNameWithoutExtension(strFile);
                node.FileExt = Path.GetExtension(strFile);
                // Image.FromFile keeps the source file locked until the image is disposed, which
                // happens when the resource leaves the container through Clear, Remove or Dispose.
                node.Img = Image.FromFile(strFile);

                res.Add(node);
            }

            //读取配置文件
            List<string> lstIniFiles = RescUtility.GetFileList(strDir,"*.ini");
            foreach (string strFile in lstIniFiles)
            {
                RescConfig node = new RescConfig();
                // A config file that cannot be read is still added, with null ConfigData.
                node.LoadFromFile(strFile);
                res.Add(node);
            }
            return res;
        }
    }
}
