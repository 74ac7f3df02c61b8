/*
 * Builds a QuestionData from XML text, reading each Question element under a Questions element
 * into the list. LoadFromText logs any failure and returns null, so callers must check for null.
 */
using System.Collections.Generic;
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;


[XmlRoot("QuestionData")]
public class QuestionData
{
    [XmlArray("Questions")]
    [XmlArrayItem("Question")]
    public List<Question> questions = new List<Question>();

    public static QuestionData LoadFromText(string text)
    {
        try
        {
            XmlSerializer serializer = new XmlSerializer(typeof(QuestionData));
            XmlReaderSettings settings = new XmlReaderSettings();
            // Input that contains a DTD makes deserialization throw, which ends in the null
            // return. The null resolver stops any external resources from being fetched.
            settings.DtdProcessing = DtdProcessing.Prohibit;
            settings.XmlResolver = null;
            return serializer.Deserialize(XmlReader.Create(new StringReader(text), settings)) as QuestionData;
        }
        catch (Exception ex)
        {
            Debug.LogError("Exception loading question data: " + ex);
            return null;
        }
    }

}
