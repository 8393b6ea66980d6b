/*
 * Describes one animal stat as a rarity plus integer verb and value codes, and builds localization
 * keys from those codes.
 */
using Framework.Localize;
public class AnimalStat
{
    public enum RarityEnum
    {
        Common = 0,
        Uncommon,
        Rare,
        Mythical,
        Unique,
    };

    public RarityEnum Rarity
    {
        get{ return this._rarity ; }
        set{ _rarity = value ; }
    }

    public int Verb
    {
        get { return this._verb; }
        set { _verb = value ; }
    }

    public int Value
    {
        get { return this._value; }
        set { _value = value ; }
    }

    RarityEnum _rarity;
    int _verb;
    int _value;

    public AnimalStat(RarityEnum rarity,int verb,  int value )
    {
            _verb = verb;
            _rarity = rarity;
            _value = value ;
    }

    /// <summary>
    /// The key is the fixed prefix with the number appended, e.g. verb 3 gives _ANIMAL_STAT_VERB_3;
    /// GetValueKey does the same with the value.
    /// </summary>
    public string GetVerbKey()
    {
        return "_ANIMAL_STAT_VERB_" + this._verb;
    }

    public string GetValueKey()
    {
        return "_ANIMAL_STAT_VALUE_" + this._value;
    }

}
