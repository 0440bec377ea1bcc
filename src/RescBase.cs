/*
 * Defines the resources held by ImageData and ResourceData: a base with a file name and extension,
 * an image resource and a text configuration resource. Each type writes and reads its fields in a
 * SerializationInfo under keys prefixed by the resource's index in its container. Each override
 * handles its own field, then calls the base for the name and extension. Keys from different
 * indexes never clash, so one SerializationInfo holds every resource. Dispose frees what a
 * resource owns, and only the image resource holds anything to free.
 */
using System;
using System.Text;
using System.Runtime.Serialization.Formatters.Binary;
using System.Runtime.Serialization;
using System.IO;
using System.Drawing;
using System.Globalization;

namespace UIResourceLibCS{
    /// <summary>
    /// 资源文件基类
    /// </summary>
    public class RescBase
    {
        /// <summary>
        /// 文件名称
        /// </summary>
        protected string m_strFileName;

        /// <summary>
        /// 文件名称
        /// </summary>
        public string FileName
        {
            get { return m_strFileName; }
            set { m_strFileName = value; }
        }
        /// <summary>
        /// 文件扩展名
        /// </summary>
        protected string m_strFileExt;

        /// <summary>
        /// 文件扩展名
        /// </summary>
        public string FileExt
        {
            get { return m_strFileExt; }
            set { m_strFileExt = value; }
        }

        /// <summary>
        /// 读取文件
        /// </summary>
        public virtual  void LoadFromFile(string strFullName)
        {
            // Splits a path: "C:\res\logo.png" gives FileName "logo" and FileExt ".png".
            m_strFileName = System.IO.Path.GetFileNameWithoutExtension(strFullName);
            m_strFileExt = System.IO.Path.GetExtension(strFullName);
        }

        /// <summary>
        /// 序列化为二进制数据
        /// </summary>
        public virtual void SaveToStream(SerializationInfo info, int orderNumber)
        {
            // Keys are the index followed by the field name, so index 2 writes "2FileName" and
            // "2FileExt"; LoadFromStream must build the same keys.
            string strName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", orderNumber, "FileName");
            info.AddValue(strName, m_strFileName);
            strName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", orderNumber, "FileExt");
            info.AddValue(strName, m_strFileExt);
        }
        /// <summary>
        /// 从二进制数据生成
        /// </summary>
        public virtual void LoadFromStream(SerializationInfo info, int orderNumber)
        {
            string strName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", orderNumber, "FileName");
            m_strFileName = info.GetString(strName);
            strName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", orderNumber, "FileExt");
            m_strFileExt = info.GetString(strName);
        }

        public virtual void Dispose()
        {
 
        }
    }

    /// <summary>
    /// 图像类资源
    /// </summary>
    public class RescImage : RescBase
    {
        /// <summary>
        /// 图像数据
        /// </summary>
        protected Image m_img;
        /// <summary>
        /// 图像数据
        /// </summary>
        public Image Img
        {
            get { return m_img; }
            set { m_img = value; }
        }

        /// <summary>
        /// 序列化为二进制数据
        /// </summary>
        public override void SaveToStream(SerializationInfo info, int orderNumber)
        {
            string strName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", orderNumber, "Image");
            // Stores the image object itself under "{n}Image", so loading it back goes through the
            // formatter's binder, which must permit the image's concrete type.
            info.AddValue(strName, m_img);
            base.SaveToStream(info, orderNumber);
        }

        /// <summary>
        /// 从二进制数据生成
        /// </summary>
        public override void LoadFromStream(SerializationInfo info, int orderNumber)
        {
            string strName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", orderNumber, "Image");
            // GetValue throws if the "{n}Image" key is missing, so a RescImage can only be loaded
            // from data that a RescImage saved.
            m_img = (Image)info.GetValue(strName, typeof(Image));
            base.LoadFromStream(info, orderNumber);
        }

        public override void Dispose()
        {
            // Disposes the owned image; any caller still holding it through Img then has a
            // disposed image.
            if (m_img != null)
                m_img.Dispose();
            base.Dispose();
        }

    }

    /// <summary>
    /// 配置文件资源
    /// </summary>
    public class RescConfig : RescBase
    {
        /// <summary>
        /// 配置文件数据
        /// </summary>
        protected string m_strData;
        /// <summary>
        /// 配置文件数据
        /// </summary>
        public string ConfigData
        { get { return m_strData; } }

       public RescConfig()
        {
        }

        public override void LoadFromFile(string strFullName)
        {
            // Reads the whole file as GB2312 text. Any failure, such as a missing file or one
            // another process has open (FileShare.None), leaves ConfigData null, and the base call
            // below still sets the name and extension.
            m_strData = null;
            try
            { 
            using (FileStream fs = new FileStream(strFullName, FileMode.Open, FileAccess.Read, FileShare.None))
            using (StreamReader sr = new StreamReader(fs, Encoding.GetEncoding("GB2312")))
            {
                m_strData = sr.ReadToEnd();
            }
            }
            catch(System.Exception)
            {
                
            }
            base.LoadFromFile(strFullName);
        }

        /// <summary>
        /// 序列化为二进制数据
        /// </summary>
        public override void SaveToStream(SerializationInfo info, int orderNumber)
        {
            string strName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", orderNumber, "ConfigData");
            // Written under "{n}ConfigData" beside the base keys, so index 1 yields "1ConfigData",
            // "1FileName" and "1FileExt".
            info.AddValue(strName, m_strData);

            base.SaveToStream(info, orderNumber);
        }

        /// <summary>
        /// 从二进制数据生成
        /// </summary>
        public override void LoadFromStream(SerializationInfo info, int orderNumber)
        {
            string strName = string.Format(CultureInfo.InvariantCulture, "{0}{1}", orderNumber, "ConfigData");
            m_strData = info.GetString(strName);
            base.LoadFromStream(info, orderNumber);
        }
    }

}
