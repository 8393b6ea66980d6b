/*
 * Screen view holding the close button, the scroll area of the animal list and the object that
 * holds its entries, each set in the inspector and returned unchanged by a read-only property.
 */
using Framework.GUI;
using Framework.GUI.Controller;
using Framework.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace Game.Screens
{
    public class ScreenViewSelectAnimal : ScreenView
    {    
        [SerializeField]
        private ControlInput _CloseButton;
        [SerializeField]
        private ScrollRect _AnimalsGrid;
        [SerializeField]
        private GameObject _AnimalGridObject;

        public ControlInput CloseButton { get { return _CloseButton; } }
        public ScrollRect AnimalsGrid {  get { return _AnimalsGrid; } }
        public GameObject AnimalGridObject {  get { return _AnimalGridObject; } }
    }

}
