/*
 * Fills a collection card with a localized title and up to _elementsView.Length element slots,
 * each tinted by whether the zoo owns that archetype. Every slot is hidden first, and slot i only
 * ever receives element id i. Ids beyond the slot count, or ids not found in the archetype
 * database, leave their slot hidden.
 */
using UnityEngine;
using UnityEngine.UI;
using Framework.IO.DocumentService;
using Framework.Utils.Patterns;
using Game.Docs.Shared;
using Game.Docs.Shared.Archetypes;
using Framework.Localize;

public class ItemCollectionView : MonoBehaviour
{
    [SerializeField]
    private Text _titleText;

    [SerializeField]
    private ItemElementView[] _elementsView = new ItemElementView[4];

    [SerializeField]
    private Color _colorHave = Color.white;

    [SerializeField]
    private Color _colorNotHave = Color.black;

    public void SetupView(ZooCollectionData.CollectionData collectionData)
    {
        if (_titleText != null)
        {
            // For example, collection ID "forest" looks up "_COLLECTION_TITLE_FOREST".
            _titleText.text = Singleton<LocalizeManager>.Instance.GetText("_COLLECTION_TITLE_" + collectionData.ID.ToUpper());
        }

        if (_elementsView != null)
        {
            ArchetypeDatabase archetypeDatabase = Singleton<DocumentService>.Instance.GetDocument<ArchetypeDatabase>("ArchetypeDB");

            // This loop has no null check, so every serialized slot must be assigned or this
            // throws.
            for (int i = 0; i < _elementsView.Length; i++)
            {
                _elementsView[i].GameObject.SetActive(false);
            }

            for (int i = 0; i < collectionData.ElementIds.Length; i++)
            {
                Archetype archetype = archetypeDatabase.GetArchetype(collectionData.ElementIds[i]);

                if (archetype != null)
                {
                    // Slots pair with ids by position; extra ids are ignored.
                    if (i < _elementsView.Length)
                    {
                        if (_elementsView[i] != null)
                        {
                            // Owned archetypes get _colorHave (white by default), others
                            // _colorNotHave (black by default).
                            bool have = Singleton<BoardBehaviour>.Instance.ZooBoard.HaveArchetype(archetype);
                            _elementsView[i].SetupView(archetype, have ? _colorHave : _colorNotHave);
                        }
                    }
                }
            }
        }
    }
}
