/*
 * Keeps the list of people walking in the zoo and reports each addition, removal or enable change
 * to listeners through events. Init must run first: it reads the visitor option and splits the
 * archetype database into all characters and visitors. Start then spawns the opening crowd, and
 * End removes everyone. Every five seconds, Update adds at most one person, trying an unlocked
 * missing staff member first, then a queued AddCharacter request, then a random visitor below the
 * level cap. Each frame it turns collisions into walk or idle priorities and drops anyone no
 * longer over a road.
 */
using System;
using System.Collections.Generic;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using UnityEngine;

namespace Game.Board.People
{
  public class ZooPeople
  {
    public delegate void NewPersonDelegate(Person p, bool isStart);

    public delegate void RemovePersonDelegate(Person p);

    public delegate void EnablePersonDelegate(Person p, bool enable);
    /// <summary>
    /// Seconds between spawn attempts; Update resets _timeToNewPerson to this after each attempt.
    /// </summary>
    private const float TimeToCheckNewPerson = 5;
    public event NewPersonDelegate OnNewPerson;
    public event RemovePersonDelegate OnRemovePerson;
    public event EnablePersonDelegate OnEnablePerson;
    /// <summary>
    /// _enabled is the effective switch and can only be true while _enabledFromOptions, the
    /// player's Visitors setting, is also true.
    /// </summary>
    private bool _enabled;
    private bool _enabledFromOptions;
    private List<Person> _people;
    /// <summary>
    /// People created by AddCharacter but not yet in _people; UpdateCustomAdds moves one over per
    /// spawn tick.
    /// </summary>
    private List<Person> _pendings;
    private List<CharacterArchetype> _characters;
    private List<CharacterArchetype> _visitors;
    private TerrainTile _door;
    private float _timeToNewPerson;

    public ZooPeople() { }


    /// <summary>
    /// Init is used for preload archetypes and initialize the starting variables
    /// </summary>
    public void Init(TerrainTile door)
    {
      _enabled = true;
      _timeToNewPerson = TimeToCheckNewPerson;
      _door = door;
      _people = new List<Person>(32);
      _pendings = new List<Person>(16);
      PlayerOptions options = Singleton<DocumentService>.Instance.GetDocument<PlayerOptions>("PlayerOptions");
      _enabledFromOptions = options.Visitors;
      _enabled = _enabledFromOptions;
      ArchetypeDatabase archDB = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");
      _characters = new List<CharacterArchetype>(archDB.Characters.Values);
      _visitors = new List<CharacterArchetype>(_characters.Count);
      foreach(CharacterArchetype ca in _characters)
      {
        if(ca.Role == eCharacterRole.Visitor)
        {
          _visitors.Add(ca);
        }
      }
    }

    public void Start(int level)
    {
      // Spawns half the visitor cap as starting visitors, e.g. level 7 gives a cap of 3 and 3/2 =
      // 1 visitor, then adds each unlocked Personnel or Animator archetype not yet present.
      for(int i = 0; i < GetMaximumVisitors(level)/2; i++)
      {
        NewCharacter(GetRandomVisitor(), true);
      }
      foreach(CharacterArchetype ca in _characters)
      {
        if(ca.Role == eCharacterRole.Personnel || ca.Role == eCharacterRole.Animator)
        {
          if(!IsCharacterInside(ca) && IsUnlockedCharacter(ca))
          {
            NewCharacter(ca, true);
          }
        }
      }

      SetEnablePeople(_enabled);
    }

    public void End()
    {
      // Always takes the last person, so each Remove shrinks the list and raises OnRemovePerson
      // until it is empty; pending people stay queued.
      while(_people.Count > 0)
      {
        Person p = _people[_people.Count - 1];
        Remove(p);
      }
    }

    /// <summary>
    /// The person joins only on a later spawn tick; null comes back when no archetype has the role.
    /// </summary>
    public Person AddCharacter(eCharacterRole role)
    {
      Person p = null;
      foreach(CharacterArchetype ca in _characters)
      {
        if(ca.Role == role)
        {
          p = new Person(ca, _door);
          _pendings.Add(p);
          break;
        }


      }
      return p;
    }

    public void RemoveCharacter(Person p)
    {
      Remove(p);
    }

    /// <summary>
    /// Update is used for manage all the people in the zoo
    /// </summary>
    public void Update()
    {
      float dt = Time.deltaTime;
      // Spawning also needs a door tile, since new people are created with _door.
      if(_enabled && _enabledFromOptions && _door != null)
      {
        _timeToNewPerson -= dt;
        if(_timeToNewPerson <= 0)
        {
          _timeToNewPerson = TimeToCheckNewPerson;
          // A missing staff member wins, then a queued custom add, and a visitor is tried only
          // when neither added anyone.
          if(!UpdatePersonnel(dt))
          {
            if(!UpdateCustomAdds(dt))
            {
              UpdateVisitors(dt);
            }
          }
        }
      }

      // Collisions are gathered first and applied afterwards, so each person gets a single Walk or
      // Idle priority per frame.
      List<Person> mustGo = new List<Person>(_people.Count);
      List<Person> mustStop = new List<Person>(_people.Count);
      UpdateCollisions(dt, mustStop, mustGo);

      foreach(Person p in mustGo)
      {
        p.PriorityBehaviour = Person.PeopleBehavior.Walk;
      }
      foreach(Person p in mustStop)
      {
        p.PriorityBehaviour = Person.PeopleBehavior.Idle;
      }

      // Goes backwards because Remove shrinks _people inside the loop.
      for(int i = _people.Count - 1; i >= 0; i--)
      {
        if(_people[i].IsWalkingOverRoad)
        {
          _people[i].Update(dt);
        }
        else
        {
          this.Remove(_people[i]);
        }
      }
    }

    public bool IsEnablePeople()
    {
      return _enabled && _enabledFromOptions;
    }

    public void SetEnabledFromOptions(bool b)
    {
      _enabledFromOptions = b;
      SetEnablePeople(b);
    }

    public void SetEnablePeople(bool enable)
    {
      // Needs both the request and the option, e.g. enable true with the option off still gives
      // false.
      _enabled = enable && _enabledFromOptions;
      List<Person> toRemove = new List<Person>();
      for(int i = 0; i < _people.Count; i++)
      {
        // When turning on, people off the road are removed instead of re-enabled; when turning
        // off, every person is disabled and reported.
        if(_enabled && !_people[i].IsWalkingOverRoad)
        {
          toRemove.Add(_people[i]);
        }
        else
        {
          _people[i].IsEnable = _enabled;
          if(OnEnablePerson != null)
          {
            OnEnablePerson(_people[i], _enabled);
          }
        }
      }

      foreach(Person p in toRemove)
      {
        Remove(p);
      }
    }

    /// <summary>
    /// Checks each unordered pair once: the earlier person in the list is told to stop and the
    /// later one to go, unless either already got a decision from an earlier pair.
    /// </summary>
    private void UpdateCollisions(float dt, List<Person> mustStop, List<Person> mustGo)
    {
      for(int i = 0; i < _people.Count; i++)
      {
        for(int j = i + 1; j < _people.Count; j++)
        {
          if(Person.AreCollide(_people[i], _people[j]))
          {
            if(!mustStop.Contains(_people[i]) && !mustGo.Contains(_people[i]))
            {
              mustStop.Add(_people[i]);
            }
            if(!mustGo.Contains(_people[j]) && !mustStop.Contains(_people[j]))
            {
              mustGo.Add(_people[j]);
            }
          }
        }
      }
    }

    private void UpdateVisitors(float dt)
    {
      int zooLevel;
      // When visiting a foreign zoo, its owner's level sets the visitor cap.
      if(Singleton<BoardBehaviour>.Instance.ForeignerInfo != null)
      {
        zooLevel = Singleton<BoardBehaviour>.Instance.ForeignerInfo.UserLevel;
      }
      else
      {
        zooLevel = Singleton<BoardBehaviour>.Instance.User.Level;
      }

      if(GetNumVisitors() < GetMaximumVisitors(zooLevel))
      {
        CharacterArchetype chr = GetRandomVisitor();
        NewCharacter(chr, false);
      }
    }

    private CharacterArchetype GetRandomVisitor()
    {
      int index = UnityEngine.Random.Range(0, _visitors.Count);
      return _visitors[index];
    }

    private int GetNumVisitors()
    {
      int num = 0;
      for(int i = 0; i < _people.Count; i++)
      {
        if(_people[i].Archetype.Role == eCharacterRole.Visitor)
        {
          num++;
        }
      }
      return num;
    }

    private int GetMaximumVisitors(int level)
    {
      // Half the level, capped at 30, e.g. level 25 allows 12 and level 80 allows 30; levels below
      // 2 allow none.
      return Math.Min(30, level / 2);
    }

    private bool UpdateCustomAdds(float dt)
    {
      if(_pendings.Count > 0)
      {
        // Takes the most recently queued person, so pending adds leave last-in, first-out, and
        // true makes Update skip visitors this tick.
        int index = _pendings.Count - 1;
        Person person = _pendings[index];
        Add(person, false);
        _pendings.RemoveAt(index);
        return true;
      }
      return false;
    }

    private bool UpdatePersonnel(float dt)
    {
      bool newAdded = false;
      if(Singleton<BoardBehaviour>.Instance.ZooBoard != null)
      {
        foreach(CharacterArchetype ca in _characters)
        {
          if(ca.Role == eCharacterRole.Personnel || ca.Role == eCharacterRole.Animator)
          {
            // The loop stops at the first unlocked archetype with nobody present, so at most one
            // staff member arrives per tick.
            if(!IsCharacterInside(ca))
            {
              bool unlockedChar = IsUnlockedCharacter(ca);
              if(unlockedChar)
              {
                newAdded = true;
                NewCharacter(ca, false);
                break;
              }
            }
          }
        }
      }
      return newAdded;
    }

    private bool IsCharacterInside(CharacterArchetype chr)
    {
      bool b = false;
      for(int i = 0; i < _people.Count; i++)
      {
        if(_people[i].Archetype.Id == chr.Id)
        {
          b = true;
          break;
        }
      }
      return b;
    }

    private bool IsUnlockedCharacter(CharacterArchetype chr)
    {
      // ByLevelZoo reads the stored GameUser level, building unlocks check placed-building stats
      // or bought upgrades by UnlockWhenbuildingId, and any other value counts as locked.
      if(chr.UnlockWhen == UnlockWhen.NotUsed)
      {
        return true;
      }
      else if(chr.UnlockWhen == UnlockWhen.ByLevelZoo)
      {
        GameUser g = Singleton<DocumentService>.Instance.GetDocument<GameUser>("GameUser");
        int zooLevel = g.Level;
        return zooLevel >= chr.UnlockAtZooLvl;
      }
      else if(chr.UnlockWhen == UnlockWhen.PurchasedBuilding)
      {
        int n = Singleton<BoardBehaviour>.Instance.ZooBoard.ZooStats.GetSpecificStat(ZooStats.eStat.BuildingsPlaced, chr.UnlockWhenbuildingId);
        if(n > 0)
        {
          return true;
        }
      }
      else if(chr.UnlockWhen == UnlockWhen.PurchasedBuildingElement)
      {
        bool b = Singleton<BoardBehaviour>.Instance.ZooBoard.BoughtUpgrades.Contains(chr.UnlockWhenbuildingId);
        return b;
      }
      return false;
    }

    private Person NewCharacter(CharacterArchetype chr, bool isStart)
    {
      Person p = new Person(chr, _door);
      this.Add(p, isStart);
      return p;
    }


    private void Add(Person person, bool isStart)
    {
      _people.Add(person);
      if(OnNewPerson != null)
      {
        OnNewPerson(person, isStart);
      }
    }

    private bool Remove(Person person)
    {
      // A person not yet active may still be pending, so it is dropped from _pendings without
      // raising OnRemovePerson and false is returned.
      bool b =_people.Remove(person);
      if(b)
      {
        if(OnRemovePerson != null)
        {
          OnRemovePerson(person);
        }
        return true;
      }
      else
      {
        _pendings.Remove(person);
      }
      return false;
    }
  }
}
