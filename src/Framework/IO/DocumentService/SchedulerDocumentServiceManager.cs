/*
 * Holds one document object of a given type under a string key, and loads or saves it through the
 * network scheduler. A constructor either creates an empty instance or rebuilds it from a
 * serialized string. Load and Store send requests; their response handlers replace the held object
 * and raise OnLoaded, or raise OnStored. Results arrive only through these events, after the
 * scheduler calls back.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Framework.Network;
using Framework.Algorithms.Compression;
using Framework.Utils;
using Framework.Utils.Patterns;

namespace Framework.IO.DocumentService
{
    public class SchedulerDocumentServiceManager : IDocumentServiceManager
    {
        private string _strKey; // identifier
        private Type _objType; // Document type
        private object _objManaged;

        public SchedulerDocumentServiceManager(string strKey, Type objType)
        {
            _strKey = strKey;
            _objType = objType;
        }

        /// <summary>
        /// The serialized text is unzipped when bIsGZipped is set, then parsed, then has its
        /// properties sorted by JSON.SortPropertiesAlphabetically, and is then deserialized into
        /// objType. A null or empty string gives a new instance of objType instead.
        /// </summary>
        public SchedulerDocumentServiceManager(string strKey, Type objType, string strObjManagedSerialized, bool bIsGZipped)
        {
            _strKey = strKey;
            _objType = objType;
            
            KnownTypesBinder knownTypes = new KnownTypesBinder();

            if (!string.IsNullOrEmpty(strObjManagedSerialized))
            {
                JObject jObj = JObject.Parse(bIsGZipped ? GZip.Unzip(strObjManagedSerialized) : strObjManagedSerialized);
                jObj = JSON.SortPropertiesAlphabetically(jObj);
                _objManaged = Newtonsoft.Json.JsonConvert.DeserializeObject(jObj.ToString(), _objType, CommandProcessorZoo.GetSerializationSettings(knownTypes));
            }
            else
                _objManaged = Activator.CreateInstance(objType);
        }

        public event OnLoadedDelegate OnLoaded;
        public event OnStoredDelegate OnStored;

        public object ObjectManaged
        {
            get { return _objManaged; }
        }

        public void Load()
        {
            NetworkScheduler.Instance.ScheduleMessage(Game.Network.CommandBuilder.BuildCommandRequestDocument(_strKey),
                                                 new Framework.Network.NetworkScheduler.MessageResponseHandler(OnRequestDocumentResponse), -1.0f);
        }

        /// <summary>
        /// Sends the serialized document but does not replace the held object; OnStored later
        /// reports the held object, not objToStore.
        /// </summary>
        public void Store<T>(T objToStore) where T:Document
        {
            KnownTypesBinder knownTypes = new KnownTypesBinder();
            string strDocument = JsonConvert.SerializeObject(objToStore, Formatting.Indented, CommandProcessorZoo.GetSerializationSettings(knownTypes));

            NetworkScheduler.Instance.ScheduleMessage(Game.Network.CommandBuilder.BuildCommandSaveDocument(_strKey, strDocument),
                new Framework.Network.NetworkScheduler.MessageResponseHandler(OnSaveDocumentResponse), -1.0f);
        }

        /// <summary>
        /// Every response starts from a fresh instance of the type. DocumentData is read only when
        /// that instance is a Document and Result is 0; an empty DocumentData, or one that
        /// deserializes to null, leaves the fresh instance in place. In all other cases OnLoaded
        /// still fires, with the fresh default instance. Messages without a response raise nothing.
        /// </summary>
        private void OnRequestDocumentResponse(NetworkMessage message)
        {
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                _objManaged = Activator.CreateInstance(_objType);
                Document defaultDocument = _objManaged as Document;
                JToken jToken = message.JSONResponse["Result"];
                if (defaultDocument != null && jToken.Value<int>() == 0)
                {
                    string strDocument = message.JSONResponse["DocumentData"].Value<string>();
                    KnownTypesBinder knownTypes = new KnownTypesBinder();
                    object objDocument = null;
                    if (!string.IsNullOrEmpty(strDocument))
                    {
                        objDocument = JsonConvert.DeserializeObject(strDocument, _objType, CommandProcessorZoo.GetSerializationSettings(knownTypes));
                    }

                    if (objDocument != null)
                    {
                        _objManaged = objDocument;
                    }

                    if (_objManaged != null)
                    {
                        if (OnLoaded != null)
                        {
                            OnLoaded(_objManaged);
                        }
                    }
                }
                else
                {
                    if (OnLoaded != null)
                    {
                        OnLoaded(_objManaged);
                    }
                }
            }
        }

        /// <summary>
        /// OnStored fires only for a message that has a response, and only while an object is held.
        /// </summary>
        private void OnSaveDocumentResponse(NetworkMessage message)
        {
            if (message.State == NetworkMessage.MessageState.HasResponse)
            {
                if (_objManaged != null)
                {
                    if (OnStored != null)
                    {
                        OnStored(_objManaged);
                    }
                }
            }
        }
    }
}
