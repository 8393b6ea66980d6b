/*
 * A plain data holder extending TaskResult with a cost, an expiration date, a coin-shortage flag,
 * and the habitat, animal and slot index concerned. It has no methods.
 */
using System;
using Framework.IO.DocumentService;
using Framework.Network;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Network;
using UnityEngine;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;


namespace Game.Tasks
{
    public class DonateAnimalTaskResult : Framework.Utils.Tasks.TaskResult
    {
        public Currency ProcedureCost;
        public DateTime ExpirationDate;
        public bool NotEnoughCoins;
        public HabitatInstance Habitat;
        public AnimalInstance Animal;
        public int SlotIndex;
    }
}
