/*
 * Loads XML from a Unity TextAsset or from a file path through an in-memory stream, logging parse
 * errors instead of throwing them. Saves a document back as UTF-8.
 */
using UnityEngine;
using System.IO;
using System.Xml;

[System.Serializable]
[ExecuteInEditMode]
internal static class XmlUtil {
    public static XmlDocument LoadXML(TextAsset xmlFile) {
        var stream = new MemoryStream(xmlFile.bytes);
        var reader = XmlReader.Create(stream);

        var doc = new XmlDocument();

        // A parse failure is only logged, so the returned document may be empty; the finally block
        // logs "loaded" even after an error.
        try {
            doc.Load(reader);

        } catch (System.Exception e) {
            Debug.Log("Error loading " + xmlFile.name + ":\n" + e);
        } finally {
            Debug.Log(xmlFile.name + " loaded");
        }
        return doc;
    }

    public static XmlDocument LoadXML(string fileName) {
        FileInfo file = new FileInfo(fileName);
        // Unlike the TextAsset overload, a missing file throws instead of only being logged.
        if (file.Exists == false)
            throw new FileNotFoundException("The file was not found.", fileName);

        byte[] data;
        using (var fs = new FileStream(fileName, FileMode.Open)) {
            data = new byte[fs.Length];
            fs.Read(data, 0, (int)fs.Length);
        }

        var stream = new MemoryStream(data);
        var reader = XmlReader.Create(stream);

        var doc = new XmlDocument();

        try {
            doc.Load(reader);

        } catch (System.Exception e) {
            Debug.Log("Error loading " + fileName + ":\n" + e);
        } finally {

        }
        return doc;
    }

    public static void WriteXML(string filepath, XmlDocument xmlDoc) {
        // Writes only when the file already exists and then overwrites it; for a new path nothing
        // is saved.
        if (File.Exists(filepath)) {
            using (TextWriter tw = new StreamWriter(filepath, false, System.Text.Encoding.UTF8)) {
                xmlDoc.Save(tw);
            }
        }
    }
}
