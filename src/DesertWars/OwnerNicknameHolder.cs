/*
 * Registers the owning car's unit id with the nickname taken from slot 4 of its Photon
 * instantiation data in a shared registry, and removes that entry when this component is
 * destroyed.
 */
using UnityEngine;

namespace DesertWars
{
    public partial class OwnerNicknameHolder : MonoBehaviour
    {
        private CarScript _owner;
        private NamesHolderRegistry _namesHolderRegistry;

        public void Init(CarScript car)
        {
            _owner = car;
            _namesHolderRegistry = UnityDI.ContainerHolder.Container.Resolve<NamesHolderRegistry>();
            var nickname = (string)_owner.photonView.instantiationData[4];
            _namesHolderRegistry.RegisterUnit(_owner.UnitId, nickname);
        }

        private void OnDestroy()
        {
            // The registry is set only by Init, so a component destroyed before Init skips
            // unregistering.
            if (_namesHolderRegistry != null)
                _namesHolderRegistry.UnregisterUnit(_owner.UnitId);
        }
    }
}
