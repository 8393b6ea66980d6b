/*
 * Runs a horizontal reward roulette. A Setup method fills a 20-slot strip of sprites and texts and
 * places the tiles, then StartAnimation resets the spin. Update scrolls the tiles left, and each
 * tile that leaves on the left is recycled to the right end with the next strip slot. Both Setup
 * methods put the real reward at slot 12, and the spin stops with that slot centred or after a
 * fixed time. Each tile that crosses the centre slows the spin, kicks the marker and raises
 * OnNewCenterReward, and stopping raises OnRouletteFinished. _listSprites and RewardsTexts are
 * read by the same slot index during setup and during the per-frame tile refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.Localize;

public class RouletteBehaviour : MonoBehaviour
{
    /// <summary>
    /// The tiles shown on screen. The early stop in Update indexes this list with % 6, so the stop
    /// logic is laid out for six tiles.
    /// </summary>
    [SerializeField]
    private List<RouletteReward>    _rewardsList;
    [SerializeField]
    private Transform               _marker;
    [SerializeField]
    private Sprite                  _GoldImage;
    [SerializeField]
    private Sprite                  _FoodImage;
    [SerializeField]
    private Color                   _defaultColor;
    [SerializeField]
    private Color                   _uniqueColor;

    /// <summary>
    /// Spin speed in anchored units per second. It starts at _maxSpeed and is never set below
    /// _minSpeed.
    /// </summary>
    private const float             _maxSpeed = 1500;
    private const float             _minSpeed = 300;

    /// <summary>
    /// Degrees per second the marker turns back toward zero after each kick.
    /// </summary>
    private const float             _markerRotationSpeed = 200;

    /// <summary>
    /// Speed removed each time a new tile is centred; _accuracy is the ±x tolerance around the
    /// centre used by the early stop.
    /// </summary>
    private const float             _decrement = 150;
    private const float             _accuracy = 20;

    private const float             _rouletteWidht = 888;
    /// <summary>
    /// Width of one tile. Tiles are placed at multiples of it, and a tile counts as centred while
    /// its x is within half of it (±96).
    /// </summary>
    private const float             _rewardWidht = 192;
    private const float             _outPositionX = 540;

    /// <summary>
    /// The early stop fires when _currentReward - 3 equals this value, which means when
    /// _currentReward is 14.
    /// </summary>
    private const int               _actualReward = 11;
    /// <summary>
    /// Length of the strip built by both Setup methods, so slot indices run from 0 to 19.
    /// </summary>
    private const int               _totalRewardsShowed = 20;

    /// <summary>
    /// Seconds after StartAnimation at which the spin stops whatever its state.
    /// </summary>
    private const float             _animationDuration = 3.65f;

    /// <summary>
    /// Index into _rewardsList of the tile last counted as centred, so a tile is counted only once
    /// per pass.
    /// </summary>
    private int                     _lastMiddleReward;

    private bool                    _newCenterReward;
    private bool                    _animating;

    private float                   _startTime;
    private float                   _currentSpeed = _maxSpeed;

    /// <summary>
    /// Strip slot most recently given to a tile. Tiles start on slots 0 to 5, and each wrap
    /// increments this value and gives that slot to the wrapped tile.
    /// </summary>
    private int                     _currentReward = 5;

    /// <summary>
    /// Chooses the refresher for recycled tiles: ChangeAnimalSprite, which also sets the colour, or
    /// ChangeFreemiumReward.
    /// </summary>
    private bool                    _isPremiumReward;

    /// <summary>
    /// Display text for each strip slot, kept parallel to _listSprites.
    /// </summary>
    [NonSerialized]
    public List<string>             RewardsTexts = new List<string>();

    public Action<int>              OnNewCenterReward;
    public Action                   OnRouletteFinished;

    private Archetype               _defaultAnimal;

    /// <summary>
    /// Sprite for each strip slot; tiles read it by slot index when set up and when recycled.
    /// </summary>
    private List<Sprite>            _listSprites = new List<Sprite>();

    void Update()
    {
        if (_animating)
        {
            _newCenterReward = false;

            // Seconds elapsed since StartAnimation.
            float currentTime = Time.time - _startTime;

            int currentIndex = _currentReward - 3;

            // Trace of the early stop: _currentReward 14 gives currentIndex 11, and (11 + 1) % 6
            // selects tile 0. Tile 0 is recycled on the seventh wrap (_currentReward 12) and then
            // shows slot 12, the real reward. The spin therefore ends when that tile is within ±20
            // of centre, or otherwise at 3.65 seconds.
            if (currentTime >= _animationDuration || (currentIndex == _actualReward && (_rewardsList[(currentIndex + 1) % 6].Transform.localPosition.x < _accuracy && _rewardsList[(currentIndex + 1) % 6].Transform.localPosition.x > -_accuracy)))
            {
                if(_currentReward -4 == _actualReward)
                {
                    Debug.Log(currentTime);
                }
                _animating = false;

                // The marker snaps upright. The tiles still move once more this frame because the
                // loop below runs after the stop.
                _marker.rotation = Quaternion.identity;

                if (OnRouletteFinished != null)
                {
                    OnRouletteFinished();
                }
            }

            int rewardCounts = _rewardsList.Count;
            for (int i = 0; i < rewardCounts; i++)
            {
                // A tile becomes the new centre when its x lies within ±_rewardWidht/2 and it is
                // not the tile already recorded.
                if (_lastMiddleReward != i)
                {
                    if (_rewardsList[i].Transform.localPosition.x < _rewardWidht/2)
                    {
                        if (_rewardsList[i].Transform.localPosition.x > -_rewardWidht/2)
                        {
                            _newCenterReward = true;
                            _lastMiddleReward = i;
                        }
                    }
                }
                // Movement is scaled by deltaTime, so the scroll speed does not depend on frame
                // rate.
                _rewardsList[i].Transform.anchoredPosition += Vector2.left * _currentSpeed * Time.deltaTime;

                if (_rewardsList[i].Transform.anchoredPosition.x < -_rewardWidht)
                {
                    _currentReward++;

                    // Wrap example with six tiles: x = -200 gives overflow 8, so the tile moves to
                    // 5 × 192 - 8 = 952, which keeps the spacing exact.
                    float overflow = -_rewardWidht - _rewardsList[i].Transform.anchoredPosition.x;

                    _rewardsList[i].Transform.anchoredPosition = new Vector2((rewardCounts - 1) * _rewardWidht - overflow, 0);

                    // The recycled tile shows the slot that _currentReward has just advanced to.
                    if (_isPremiumReward)
                    {
                        ChangeAnimalSprite(_rewardsList[i], _currentReward);
                    }
                    else
                    {
                        ChangeFreemiumReward(_rewardsList[i], _currentReward);
                    }
                }
            }

            if (_newCenterReward)
            {
                // Speed runs 1500, 1350, … down to 450 over seven centrings. Because 450 is not
                // above 1.5 × 300, the eighth centring sets it to 300, where it then stays.
                if (_currentSpeed > 1.5f * _minSpeed)
                {
                    _currentSpeed -= _decrement;
                }
                else
                {
                    _currentSpeed = _minSpeed;
                }

                if (OnNewCenterReward != null)
                {
                    // Listeners receive _currentReward - 2 as the centred slot index.
                    OnNewCenterReward(_currentReward - 2);
                }

                // Kicks the marker to -40° on each new centre tile.
                _marker.rotation = Quaternion.Euler(0f, 0f, -40f);
            }

            // A negative quaternion z is a clockwise tilt. The marker turns back at 200°/s (about
            // 0.2 s from -40°) and is snapped to identity once it reaches or passes zero.
            if (_marker.rotation.z < 0)
            {
                _marker.Rotate(0, 0, _markerRotationSpeed * Time.deltaTime);
            }
            else if (_marker.rotation.z >= 0)
            {
                _marker.rotation = Quaternion.identity;
            }
        }
    }

    /// <summary>
    /// A Setup method must run first so the strip and the tile positions exist. Resetting
    /// _currentReward to 5 matches tiles 0 to 5 showing slots 0 to 5 after setup.
    /// </summary>
    public void StartAnimation()
    {
        _animating = true;

        _startTime = Time.time;
        _currentSpeed = _maxSpeed;

        _lastMiddleReward = 0;
        _currentReward = 5;
    }

    public void SetupPremiumRewards(AnimalArchetype reward)
    {
        RewardsTexts.Clear();
        _listSprites.Clear();
        _isPremiumReward = true;

        // Both documents are fetched by key from the DocumentService singleton.
        ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
        ZooMailOfficeDocument zooMailOffice = Singleton<DocumentService>.Instance.GetDocument<ZooMailOfficeDocument>("ZooMailOffice");

        List<Archetype> rewardList = new List<Archetype>();

        ShuffleList<int> shuffleList = new ShuffleList<int>();

        Debug.Log(reward.Id);
        // Deer replaces a featured animal whose ShowInStore is false.
        _defaultAnimal = archetypeDatabase.Animals["Deer"];
        // Entry 0 is always the real reward. shuffleList receives each entry index as the entry is
        // added.
        rewardList.Add(reward);
        shuffleList.Add(0);

        // Seven bands of 0.05 each (35% in total) each pick one named featured animal for entry 1.
        // The remaining 65% pick a random animal from the premium list, re-rolling until it is not
        // one of those seven.
        float value = UnityEngine.Random.Range(0.0f, 1.0f);

        if (value < 0.05f)
        {
            rewardList.Add(archetypeDatabase.Animals["Vakypandy"].ShowInStore ? archetypeDatabase.Animals["Vakypandy"] : _defaultAnimal);
        }
        else if (value >= 0.05f && value < 0.10f)
        {
            rewardList.Add(archetypeDatabase.Animals["Trotuman"].ShowInStore ? archetypeDatabase.Animals["Trotuman"] : _defaultAnimal);
        }
        else if (value >= 0.10f && value < 0.15f)
        {
            rewardList.Add(archetypeDatabase.Animals["Revieh"].ShowInStore ? archetypeDatabase.Animals["Revieh"] : _defaultAnimal);
        }
        else if (value >= 0.15f && value < 0.20f)
        {
            rewardList.Add(archetypeDatabase.Animals["Luburso"].ShowInStore ? archetypeDatabase.Animals["Luburso"] : _defaultAnimal);
        }
        else if (value >= 0.20f && value < 0.25f)
        {
            rewardList.Add(archetypeDatabase.Animals["Jonas"].ShowInStore ? archetypeDatabase.Animals["Jonas"] : _defaultAnimal);
        }
        else if (value >= 0.25f && value < 0.30f)
        {
            rewardList.Add(archetypeDatabase.Animals["Rudolf"].ShowInStore ? archetypeDatabase.Animals["Rudolf"] : _defaultAnimal);
        }
        else if (value >= 0.30f && value < 0.35f)
        {
            rewardList.Add(archetypeDatabase.Animals["Gorilla"].ShowInStore ? archetypeDatabase.Animals["Gorilla"] : _defaultAnimal);
        }
        else
        {
            string animalId = zooMailOffice.PremiumRewardsList[UnityEngine.Random.Range(0, zooMailOffice.PremiumRewardsList.Count)].AnimalId;

            while (animalId == "Vakypandy" || animalId == "Trotuman" || animalId == "Revieh" || animalId == "Rudolf" || animalId == "Jonas" || animalId == "Luburso" || animalId == "Gorilla")
            {
                animalId = zooMailOffice.PremiumRewardsList[UnityEngine.Random.Range(0, zooMailOffice.PremiumRewardsList.Count)].AnimalId;
            }

            Archetype rewardArchetype = archetypeDatabase.Animals[animalId];
            rewardList.Add(rewardArchetype);
        }

        shuffleList.Add(1);

        // Entries 2 to 19 are fillers drawn the same way, so they are never featured animals.
        for (int i = 2; i < _totalRewardsShowed; i++)
        {
            string animalId = zooMailOffice.PremiumRewardsList[UnityEngine.Random.Range(0, zooMailOffice.PremiumRewardsList.Count)].AnimalId;

            while (animalId == "Vakypandy" || animalId == "Trotuman" || animalId == "Revieh" || animalId == "Rudolf" || animalId == "Jonas" || animalId == "Luburso" || animalId == "Gorilla")
            {
                animalId = zooMailOffice.PremiumRewardsList[UnityEngine.Random.Range(0, zooMailOffice.PremiumRewardsList.Count)].AnimalId;
            }

            Archetype rewardArchetype =  archetypeDatabase.Animals[animalId];
            rewardList.Add(rewardArchetype);
            shuffleList.Add(i);
        }

        // Slot 12 always gets the real reward, which matches the stop condition in Update. Shuffle
        // is called for every slot, including slot 12, where its result is not used.
        for (int j = 0; j < _totalRewardsShowed; j++)
        {
            int shuffledIndex = shuffleList.Shuffle();
            Archetype rewardArchetype;

            if(j == 12)
            {
                rewardArchetype = rewardList[0];
            }
            else
            {
                rewardArchetype = rewardList[shuffledIndex];
            }

            Sprite rewardSprite = ResourceManager.GetSprite(rewardArchetype);

            // The text is the localized key "_" plus the upper-cased id, e.g. Deer becomes
            // "_DEER".
            RewardsTexts.Add(Singleton<LocalizeManager>.Instance.GetText("_" + rewardArchetype.Id.ToUpperInvariant()));
            _listSprites.Add(rewardSprite);
            
            // Only slots that have a tile get a sprite now, and each of those tiles is placed at j
            // × 192.
            if(j < _rewardsList.Count)
            {
                ChangeAnimalSprite(_rewardsList[j], j);
                _rewardsList[j].Transform.anchoredPosition = new Vector2(j * _rewardWidht , 0);
            }
        }
    }

    /// <summary>
    /// Colours a tile by its slot text: _uniqueColor when the text equals one of the seven featured
    /// names, otherwise _defaultColor. spriteIndex must be a slot that has already been filled.
    /// </summary>
    private void ChangeAnimalSprite(RouletteReward rouletteReward, int spriteIndex)
    {
        if (RewardsTexts[spriteIndex] == "Vakypandy" || RewardsTexts[spriteIndex] == "Trotuman" || RewardsTexts[spriteIndex] == "Revieh" || RewardsTexts[spriteIndex] == "Rudolf" || RewardsTexts[spriteIndex] == "Jonas" || RewardsTexts[spriteIndex] == "Luburso" || RewardsTexts[spriteIndex] == "Gorilla")
        {
            rouletteReward.ChangeBackgroundColor(_uniqueColor);
        }
        else
        {
            rouletteReward.ChangeBackgroundColor(_defaultColor);
        }
        rouletteReward.ChangeReward(_listSprites[spriteIndex]);
    }

    public void SetupFreeRewards(ZooReward reward)
    {
        RewardsTexts.Clear();
        _listSprites.Clear();
        _isPremiumReward = false;
        ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
        ZooMailOfficeDocument zooMailOffice = Singleton<DocumentService>.Instance.GetDocument<ZooMailOfficeDocument>("ZooMailOffice");

        ShuffleList<int> shuffleList = new ShuffleList<int>(new int[] { 0, 1, 2, 3, 4, 5 });
        List<Sprite> rewards = new List<Sprite>();

        List<ZooReward> freeRewardsList = zooMailOffice.FreemiumRewardsList;

        List<Archetype> rewardsAnimals = new List<Archetype>();
        List<Archetype> rewardsDecoration = new List<Archetype>();

        // Builds the filler pools from the freemium list. An entry with a non-empty AnimalId goes
        // to the animals; otherwise an entry with a non-empty BuildingId goes to the decorations.
        for (int i = 0; i < freeRewardsList.Count; i++)
        {
            if (freeRewardsList[i].AnimalId != String.Empty)
            {
                Archetype archetype = archetypeDatabase.Animals[freeRewardsList[i].AnimalId];
                rewardsAnimals.Add(archetype);
            }
            else if (freeRewardsList[i].BuildingId != String.Empty)
            {
                Archetype archetype = archetypeDatabase.Decorations[freeRewardsList[i].BuildingId];
                rewardsDecoration.Add(archetype);
            }
        }

        List<string> freemiumRewardName = new List<string>();

        // Entry 0 is the real reward, taken from the first of coins, food, animal or building that
        // is set. If none is set, nothing is added and index 0 becomes the first filler.
        if(reward.Coins > 0)
        {
            rewards.Add(_GoldImage);
            freemiumRewardName.Add(reward.Coins.ToString());
        }
        else if(reward.Food > 0)
        {
            rewards.Add(_FoodImage);
            freemiumRewardName.Add(reward.Food.ToString());
        }
        else if(reward.AnimalId != String.Empty)
        {
            rewards.Add(ResourceManager.GetSprite(archetypeDatabase.Animals[reward.AnimalId]));
            freemiumRewardName.Add(Singleton<LocalizeManager>.Instance.GetText("_" + reward.AnimalId.ToUpperInvariant()));
        }
        else if(reward.BuildingId != String.Empty)
        {
            rewards.Add(ResourceManager.GetSprite(archetypeDatabase.Decorations[reward.BuildingId]));
            freemiumRewardName.Add(Singleton<LocalizeManager>.Instance.GetText("_" + reward.BuildingId.ToUpperInvariant()));
        }

        // Nineteen fillers follow. About a third are gold of 2000 to 9000, since the integer
        // Random.Range excludes 10, and about a third are food of 500 to 1100. The rest are items,
        // 70% from decorations and 30% from animals.
        for (int i = 1; i < _totalRewardsShowed; i++)
        {
            float value = UnityEngine.Random.Range(0.0f, 1.0f);

            if (value < 0.33f)
            {
                rewards.Add(_GoldImage);
                freemiumRewardName.Add((UnityEngine.Random.Range(2, 10) * 1000).ToString());
            }
            else if(value > 0.33f && value < 0.66f)
            {
                rewards.Add(_FoodImage);
                freemiumRewardName.Add((UnityEngine.Random.Range(5, 12) * 100).ToString());
            }
            else
            {
                float rewardKindRoll = UnityEngine.Random.Range(0.0f, 1.0f);
                if(rewardKindRoll < 0.7f)
                {
                    Archetype archetype = rewardsDecoration[UnityEngine.Random.Range(0, rewardsDecoration.Count)];
                    rewards.Add(ResourceManager.GetSprite(archetype));
                    freemiumRewardName.Add(Singleton<LocalizeManager>.Instance.GetText("_" + archetype.Id.ToUpperInvariant()));
                }
                else
                {
                    Archetype archetype = rewardsAnimals[UnityEngine.Random.Range(0, rewardsAnimals.Count)];
                    rewards.Add(ResourceManager.GetSprite(archetype));
                    freemiumRewardName.Add(Singleton<LocalizeManager>.Instance.GetText("_" + archetype.Id.ToUpperInvariant()));
                }
                
            }
        }

        // Slot 12 gets entry 0, the real reward. The other slots take an index from shuffleList,
        // which was seeded with 0 to 5, so they show only the first six entries.
        for (int i = 0; i < _totalRewardsShowed; i++)
        {
            int finalReward;
            if (i == 12)
            {
                finalReward = 0;
            }
            else
            {
                finalReward = shuffleList.Shuffle();
            }
            _listSprites.Add(rewards[finalReward]);
            if (i < _rewardsList.Count)
            {
                ChangeFreemiumReward(_rewardsList[i], i);
                _rewardsList[i].Transform.anchoredPosition = new Vector2(i * _rewardWidht, 0);
            }
            RewardsTexts.Add(freemiumRewardName[finalReward]);
        }
    }

    /// <summary>
    /// Freemium tiles always use _defaultColor.
    /// </summary>
    private void ChangeFreemiumReward(RouletteReward rouletteReward, int indexReward)
    {
        Sprite sprite = _listSprites[indexReward];
        rouletteReward.ChangeBackgroundColor(_defaultColor);
        rouletteReward.ChangeReward(sprite);
    }

    /// <summary>
    /// Localizes the last '_'-separated segment of a sprite name and appends it to RewardsTexts,
    /// e.g. "icon_deer" becomes the key "_DEER".
    /// </summary>
    private void AddNameLocalizated(string spriteName)
    {
        String[] parseName = spriteName.Split('_');
        String currentName = parseName[parseName.Length - 1];
        RewardsTexts.Add(Singleton<LocalizeManager>.Instance.GetText("_" + currentName.ToUpperInvariant()));
    }
}
