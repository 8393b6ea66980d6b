/*
 * Tracks the hothouse's crop slots, each holding a crop instance id (Guid.Empty when free), an
 * unlocked flag and free-video data. AddCrop fills the first unlocked empty slot. GetFoodToCollect
 * and HasCropReady resolve slot ids through the live ZooBoard crop instances and treat a crop as
 * ready once TimeSpanGame.SecondsLeft of its collect date is zero or less. After deserialization,
 * any slot list that does not hold exactly three entries is replaced by three empty slots with
 * only the first unlocked.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Docs.Shared.Archetypes;
using Newtonsoft.Json;

namespace Game.Docs.Shared
{
    public class CropSlot
    {
        public CropSlot()
        {
           
        }
        /// <summary>
        /// new Guid() equals Guid.Empty, so a new slot starts free.
        /// </summary>
        public Guid CropsInstanceId = new Guid();
        public DateTime NextFreeVideoSkipDate = DateTime.MinValue;
        public bool bUnlocked;
        public bool bFreeVideo;
    }

    [Serializable]
    public class HothouseInstance : BuildingInstance
    {
        #region Private Fields

        /// <summary>
        /// One label per slot, in slot order.
        /// </summary>
        public static readonly string[] k_Slot_Labels = {
            "SlotHothouse0",
            "SlotHothouse1",
            "SlotHothouse2"
        };

        private const int k_Max_Crops = 3;

        /// <summary>
        /// The argument sets capacity only, so a freshly constructed hothouse has no slots and
        /// AddCrop returns false until the list is filled.
        /// </summary>
        private List<CropSlot> _cropSlots = new List<CropSlot>(k_Max_Crops);

        #endregion

        #region Constructor

        public HothouseInstance() : base()
        {
        }

        #endregion

        #region Public Properties

        public List<CropSlot> CropSlots
        {
            get { return _cropSlots; }
            set { _cropSlots = value; }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Records whether FreeVideoWatcher reports a free video at planting time. Returns false
        /// when no unlocked slot is empty.
        /// </summary>
        public bool AddCrop(CropInstance cropInstance)
        {
            foreach (CropSlot cropSlot in _cropSlots)
            {
                if (cropSlot.bUnlocked && cropSlot.CropsInstanceId == Guid.Empty)
                {
                    cropSlot.CropsInstanceId = cropInstance.Id;
                    cropSlot.bFreeVideo = Framework.Utils.Patterns.Singleton<FreeVideoWatcher>.Instance.GetFreeVideo();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Sums Food over every slot crop that is ready and returns their ids in itemsFinished: two
        /// ready crops with Food 20 and 30 give 50. With bResetTime, each ready crop's
        /// DateToCollect is set to DateTime.MinValue.
        /// </summary>
        public float GetFoodToCollect(bool bResetTime, out List<System.Guid> itemsFinished)
        {   //Return food value and list of items (if any), removing finished crops from the hothouses.
            itemsFinished = new List<System.Guid>();

            float food = 0;
            ArchetypeDatabase archDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
            foreach (CropSlot cropSlot in _cropSlots)
            {
                CropInstance crop = null;
                if (Singleton<BoardBehaviour>.Instance.ZooBoard.CropInstances.TryGetValue(cropSlot.CropsInstanceId, out crop))
                {
                    if (crop != null && TimeSpanGame.SecondsLeft(crop.DateToCollect) <= 0)
                    {
                        CropsArchetype cropArchetype = archDB.GetCropArchetype(crop.ArchetypeID);

                        food += cropArchetype.Food;
                        itemsFinished.Add(crop.Id);
                        if (bResetTime)
                        {
                            crop.DateToCollect = System.DateTime.MinValue;
                        }
                    }
                }
            }

            return food;
        }

        /// <summary>
        /// True only when the given crop sits in one of the slots and is ready.
        /// </summary>
        public bool HasCropReady(CropInstance cropInstance)
        {
            foreach (CropSlot cropSlot in CropSlots)
            {
                CropInstance crop = null;
                if (Singleton<BoardBehaviour>.Instance.ZooBoard.CropInstances.TryGetValue(cropSlot.CropsInstanceId, out crop) && crop != null)
                {
                    if (TimeSpanGame.SecondsLeft(crop.DateToCollect) <= 0 && cropInstance == crop)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool IsSlotFree()
        {
            foreach (CropSlot cropSlot in _cropSlots)
            {
                if (cropSlot.bUnlocked && cropSlot.CropsInstanceId == Guid.Empty)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion
        #region Private Methods

        /// <summary>
        /// Runs after fields are populated despite its name. Any count other than 3 discards the
        /// saved slots: a saved list of two becomes three empty slots with only the first unlocked.
        /// </summary>
        [OnDeserialized]
        protected void OnDeserializing(StreamingContext context)
        {
            if (_cropSlots == null || _cropSlots.Count!=3)
            {
                _cropSlots = new List<CropSlot>(k_Max_Crops);
                _cropSlots.Add(new CropSlot() { CropsInstanceId = Guid.Empty, bUnlocked = true } );
                _cropSlots.Add(new CropSlot() { CropsInstanceId = Guid.Empty, bUnlocked = false});
                _cropSlots.Add(new CropSlot() { CropsInstanceId = Guid.Empty, bUnlocked = false});
            }
        }

        #endregion
    }
}
