/*
 * Request message for auto collect. It carries a type of None, BuyAutoCollect or DoAutoCollect,
 * plus either a buy index or the ids of the habitats and shops to collect from.
 */
using System;
using System.Collections.Generic;

namespace Game.Docs.Shared
{
    [Serializable]
    public class AutoCollectRequest
    {
        public enum RequestType
        {
            None,
            BuyAutoCollect,
            DoAutoCollect
        }

        private RequestType _requestType;
        private int _autoCollectBuyIndex;
        private List<Guid> _listHabitats;
        private List<Guid> _listShops;

        /// <summary>
        /// The parameterless form starts as None, with index 0 and null lists.
        /// </summary>
        public AutoCollectRequest()
        {
            _requestType = RequestType.None;
        }

        /// <summary>
        /// Sets only the type and index. Both lists stay null.
        /// </summary>
        public AutoCollectRequest(RequestType type, int autoCollectIndex)
        {
            _requestType = type;
            _autoCollectBuyIndex = autoCollectIndex;
        }

        /// <summary>
        /// Keeps the given lists themselves, so later changes by the caller show up in the request.
        /// The buy index stays 0.
        /// </summary>
        public AutoCollectRequest(RequestType type, List<Guid> listHabitats, List<Guid> listShops)
        {
            _requestType = type;
            _listHabitats = listHabitats;
            _listShops = listShops;
        }

        public RequestType Request
        {
            get { return _requestType; }
            set { _requestType = value; }
        }

        public int AutoCollectBuyIndex
        {
            get { return _autoCollectBuyIndex; }
            set { _autoCollectBuyIndex = value; }
        }

        public List<Guid> ListHabitats
        {
            get { return _listHabitats; }
            set { _listHabitats = value; }
        }

        public List<Guid> ListShops
        {
            get { return _listShops; }
            set { _listShops = value; }
        }


    }
}
