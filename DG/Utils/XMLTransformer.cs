using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;

namespace DG.Utils {
    /// <summary>Turns a data set into text through an XSLT that an assembly embeds.</summary>
    public class XMLTransformer {
        /// <summary>
        /// The data set's XML run through the embedded XSLT whose resource name ends with
        /// sResourceName (the resource names carry the assembly's default namespace in front).
        /// </summary>
        public string TransformDataSetFromResource(DataSet ds, string sResourceName, XsltArgumentList xslArguments, Assembly oAssembly) {
            string sName = oAssembly.GetManifestResourceNames().FirstOrDefault(n => n.Equals(sResourceName, StringComparison.OrdinalIgnoreCase)
                || n.EndsWith("." + sResourceName, StringComparison.OrdinalIgnoreCase));
            if (sName == null) throw new FileNotFoundException("The transform " + sResourceName + " is not embedded in " + oAssembly.GetName().Name + ".");
            var xslt = new XslCompiledTransform();
            using (Stream st = oAssembly.GetManifestResourceStream(sName))
            using (XmlReader xr = XmlReader.Create(st)) {
                xslt.Load(xr);
            }
            using (var sr = new StringReader(ds.GetXml()))
            using (XmlReader input = XmlReader.Create(sr))
            using (var sw = new StringWriter()) {
                xslt.Transform(input, xslArguments, sw);
                return sw.ToString();
            }
        }
    }
}
