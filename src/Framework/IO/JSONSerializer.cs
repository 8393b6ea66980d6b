/*
 * Saves and loads objects that implement IJSONSerializer as JSON, to or from a node, a stream or a
 * file under persistentDataPath. Each object fills or reads the node itself and reports success
 * through its out result, which starts as Failed. The file methods write and read UTF-16 text, so
 * a file saved here is read back with the same encoding.
 */
using System;
using System.Text;
using System.IO;
using UnityEngine;

namespace Framework.IO
{
    public class JSONSerializer
    {
        public JSONSerializer()
        {
        }

        public static JSONSerializerResult SaveJSONObject(JSONNode jsonNode, IJSONSerializer objToWrite)
        {
            JSONSerializerResult result = JSONSerializerResult.Failed;
            objToWrite.OnJSONSerialize(jsonNode, out result);
            return result;
        }

        /// <summary>
        /// The object is written into a new JSONClass root, and text is written only on Success, so
        /// a failed save leaves the writer untouched; exceptions become Failed.
        /// </summary>
        public static JSONSerializerResult SaveJSONObject(StreamWriter writer, IJSONSerializer objToWrite)
        {
            JSONSerializerResult result = JSONSerializerResult.Failed;

            JSONClass jsonRoot = new JSONClass();

            try
            {
                result = SaveJSONObject(jsonRoot, objToWrite);

                if (result == JSONSerializerResult.Success)
                {
                    writer.Write(jsonRoot.ToString());
                }
            }
            catch (Exception E)
            {
                result = JSONSerializerResult.Failed;
            }

            return result;
        }

        public static JSONSerializerResult SaveJSONObjectToFile(string path, IJSONSerializer objToWrite)
        {
            JSONSerializerResult saveResult = JSONSerializerResult.Failed;

            // path is relative to Application.persistentDataPath; missing directories are created
            // and an existing file is overwritten.
            string fullpath = Application.persistentDataPath + '/' + path;

            string directory = Path.GetDirectoryName(fullpath);
            DirectoryInfo dirInfo = global::System.IO.Directory.CreateDirectory(directory);
            if (dirInfo != null)
            {
                StreamWriter writer = new StreamWriter(fullpath, false, System.Text.Encoding.Unicode);
                if (writer != null)
                {
                    saveResult = SaveJSONObject(writer, objToWrite);
                    writer.Close();
                }
            }

            return saveResult;
        }

        public static JSONSerializerResult LoadJSONObject(JSONNode jsonNode, IJSONSerializer objToRead)
        {
            JSONSerializerResult result = JSONSerializerResult.Failed;
            objToRead.ONJSONDeserialize(jsonNode, out result);
            return result;
        }

        public static JSONSerializerResult LoadJSONObject(StreamReader reader, IJSONSerializer objToRead)
        {
            JSONSerializerResult result = JSONSerializerResult.Failed;

            string inputString = reader.ReadToEnd();
            // If parsing yields null, the object is never called and Failed is returned.
            JSONNode jsonRoot = JSONNode.Parse(inputString);

            if (jsonRoot != null)
            {
                objToRead.ONJSONDeserialize(jsonRoot, out result);
            }

            return result;
        }

        public static JSONSerializerResult LoadJSONObjectFromFile(string path, IJSONSerializer objToRead)
        {
            JSONSerializerResult loadResult = JSONSerializerResult.Failed;

            string fullpath = Application.persistentDataPath + '/' + path;

            // A missing or unreadable file returns Failed instead of throwing.
            try
            {
                StreamReader objFileReader = new StreamReader(fullpath, System.Text.Encoding.Unicode);
                if (objFileReader != null)
                {
                    loadResult = LoadJSONObject(objFileReader, objToRead);
                    objFileReader.Close();
                }
            }
            catch (Exception E)
            {
            }

            return loadResult;
        }
    }
}
