/*
 * Asks the server for the animals currently offered by the board's genetic reserve and turns the
 * reply into a RequestGeneticReserveAnimalsTaskResult. BeginTask sends the request with the
 * reserve's Id. The response handler decodes the offered animals, their prices, the procedure
 * cost, the expiry and the refresh counter, applies the returned zoo stats to the board and
 * records the spend for analytics. Failure codes for missing coins or missing premium coins become
 * flags on the result, so callers can tell them apart from other errors.
 */
using System;
using System.Collections.Generic;
using Framework.Network;
using Framework.Utils.Patterns;
using Framework.Utils.Tasks;
using Game.Docs.Shared;
using Game.Network;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Game.Tasks
{
  /// <summary>
  /// On failure only IsOK and the two NotEnough flags are set; the data fields are filled only when
  /// the server reports success.
  /// </summary>
  public class RequestGeneticReserveAnimalsTaskResult : TaskResult
  {
    public Currency ProcedureCost;

    public List<AnimalInstance> AnimalInstances;

    public List<Currency> AnimalPrices;

    public DateTime ExpirationDate;

    public int RefreshCounter;

    public bool NotEnoughCoins;

    public bool NotEnoughPremiumCoins;
  }

  public class RequestGeneticReserveAnimalsTask : ZooTask
  {
    public RequestGeneticReserveAnimalsTask()
    {
    }

    public override void BeginTask()
    {
      Singleton<NetworkScheduler>.Instance.ScheduleMessage( CommandBuilder.BuildCommandRequestGeneticReserveAnimals(Singleton<BoardBehaviour>.Instance.ZooBoard.GeneticReserve.Id), OnRequestGeneticReserveAnimalsResponse );
    }

    public override void UpdateTask( float fElapsed )
    {
    }

    public override void EndTask( bool bSave = true )
    {
      if (this._result.IsOK)
      {
      }
      base.EndTask( bSave );
    }

    private void OnRequestGeneticReserveAnimalsResponse( NetworkMessage message )
    {
      base.OnMessageResponse( message );
      this._bIsFinished = true;
      // Replaces whatever base.OnMessageResponse stored with a failure result. A missing response
      // or an unmatched code therefore still leaves a RequestGeneticReserveAnimalsTaskResult with
      // IsOK false and both flags false.
      this._result = new RequestGeneticReserveAnimalsTaskResult()
      {
        IsOK = false
      };
      if (message.State == NetworkMessage.MessageState.HasResponse)
      {
        // Success here is a Result of literal 0. The two coin failures are matched against
        // NetworkConstantsZoo codes, and any other value falls through to the generic failure.
        if (message.JSONResponse["Result"].Value<int>() == 0)
        {
          // Each payload field arrives as a JSON string nested inside the response, so it is read
          // as a string first and deserialized separately below.
          string currencyJson = message.JSONResponse["Currency"].Value<string>();
          string animalsJson = message.JSONResponse["ListAnimals"].Value<string>();
          string pricesJson = message.JSONResponse["ListPrices"].Value<string>();
          string expirationJson = message.JSONResponse["ExpirationDate"].Value<string>();
          int refreshCounter = message.JSONResponse["RefreshCounter"].Value<int>();
          string zooStatsJson = message.JSONResponse["ZooStats"].Value<string>();

          // Each call builds its settings with a fresh KnownTypesBinder, the same way the other
          // tasks decode server documents.
          var currency = JsonConvert.DeserializeObject<Currency>(currencyJson, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
          var animals = JsonConvert.DeserializeObject<List<AnimalInstance>>(animalsJson, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
          var prices = JsonConvert.DeserializeObject<List<Currency>>(pricesJson, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
          var expirationDate = JsonConvert.DeserializeObject<DateTime>(expirationJson, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));
          var zooStats = JsonConvert.DeserializeObject<ZooStats>(zooStatsJson, CommandProcessorZoo.GetSerializationSettings(new Framework.IO.DocumentService.KnownTypesBinder()));

          // ZooStats holds a differential, which is added to the board's stats. Pending stat
          // changes are then cleared and missions are re-evaluated against the new totals.
          Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.AddDifferential(zooStats);
          Singleton<BoardBehaviour>.Instance.ClearStatChanges();
          Singleton<BoardBehaviour>.Instance.MissionManager.UpdateMissions(false);

          this._result = new RequestGeneticReserveAnimalsTaskResult()
                          {
                            IsOK = true,
                            AnimalInstances = animals,
                            AnimalPrices = prices,
                            ProcedureCost = currency,
                            ExpirationDate = expirationDate,
                            RefreshCounter = refreshCounter,
                            NotEnoughCoins = false,
                            NotEnoughPremiumCoins = false
                          };
          // Records the procedure cost as a resource sink under the RequestGenetic action with the
          // label Refresh.
          GameAppStatsProxy.AddSinkActionResource(GameAppStatsProxy.Action.RequestGenetic, "Refresh", currency);
        }
        else if (message.JSONResponse["Result"].Value<int>() == NetworkConstantsZoo.k_Result_NotEnoughCoins)
        {
          this._result = new RequestGeneticReserveAnimalsTaskResult()
                          {
                            IsOK = false,
                            NotEnoughPremiumCoins = false,
                            NotEnoughCoins = true
                          };
        }
        else if (message.JSONResponse["Result"].Value<int>() == NetworkConstantsZoo.k_Result_NotEnoughPremiumCoins)
        {
          this._result = new RequestGeneticReserveAnimalsTaskResult()
                          {
                            IsOK = false,
                            NotEnoughPremiumCoins = true,
                            NotEnoughCoins = false
                          };
        }
        else
        {
          this._result = new RequestGeneticReserveAnimalsTaskResult()
                          {
                            IsOK = false,
                            NotEnoughPremiumCoins = false,
                            NotEnoughCoins = false
                          };
        }
      }
      else
      {
      }
    }


    protected override Type GetResultType()
    {
      return typeof (RequestGeneticReserveAnimalsTaskResult);
    }
  }
}
