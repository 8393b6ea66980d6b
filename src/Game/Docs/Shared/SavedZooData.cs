/*
 * A document that maps Guid keys to strings. The dictionary stays null until it is assigned
 * through the property.
 */
using Framework.IO.DocumentService;
using System;
using System.Collections.Generic;

namespace Game.Docs.Shared
{    
    [System.Serializable]
    public class SavedZooData : Document
    {
        private Dictionary<Guid, string> _zoos;

        public SavedZooData()
        {
            
        }

        public Dictionary<Guid, string> Zoos
        {
            get { return _zoos; }
            set { _zoos = value; }
        }
    }
}
