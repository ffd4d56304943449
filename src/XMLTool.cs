/*
 * Downloads an XML document from a URL and returns the inner text of the first node matched by an
 * XPath evaluated from the root element, or null on any failure.
 */
using System;
using System.Net;
using System.Xml;

namespace GalraNex
{
    public static class XMLTool
    {
        public static string GetXml(string Url, string name)
        {
            string nodeText = string.Empty;
            System.IO.Stream xmlStream = null;
            System.Xml.XmlDocument xmlDocument = new System.Xml.XmlDocument();
            // With no resolver, external DTDs and entities are not fetched while loading.
            xmlDocument.XmlResolver = null;
            try
            {
                // 读取数据
                HttpWebRequest request = (HttpWebRequest)HttpWebRequest.Create(Url);
                xmlStream = request.GetResponse().GetResponseStream();

                //加载URL中的Xml数据到XmlDocument对象
                xmlDocument.Load(xmlStream);
                xmlStream.Close();

                //读取节点 此处使用XmlDocument的DocumentElement属性获取根节点
                XmlNode xn = xmlDocument.DocumentElement;
                nodeText = xn.SelectSingleNode(name).InnerText;
            }
            catch (Exception)
            {
                if (xmlStream != null) xmlStream.Close();
                // Network and parse errors, and a missing node (SelectSingleNode returning null),
                // all end here as null.
                return null;
            }
            return nodeText;
        }
    }
}
