using System.Collections;
using uFrame.Kernel;
using UniRx;
using UnityEngine;

namespace GartaLin.Services
{
    public class GoToAdditionalLocationCmd
    {
    }

    public class GoToMainLocationCmd
    {
    }

    /// <summary>
    /// Fade timing of a location switch, in seconds: cover, hold, uncover.
    /// </summary>
    public class SwitchLocationCmd
    {
        public float FadeIn;
        public float Fade;
        public float FadeOut;
    }

    /// <summary>
    /// Where the level's play is: the main location, the additional one (the dungeon), or the main
    /// location again after the trip. A switch fades the screen first; the location changes, and
    /// its command is published, once the screen is covered.
    /// </summary>
    public class LocationService : SystemServiceMonoBehavior
    {
        public enum ELocation
        {
            MainLocation,
            AdditionalLocation,
            ReturnMainLocation
        }

        public float fadeIn = 0.5f;
        public float fade = 0.5f;
        public float fadeOut = 0.5f;

        private ELocation _location = ELocation.MainLocation;
        private bool _isSwitching;

        public override void Setup()
        {
            base.Setup();
            this.OnEvent<SceneLoaderEvent>().Where(x => x.State == SceneState.Loaded && x.SceneRoot is GameScene).Subscribe(x =>
            {
                _location = ELocation.MainLocation;
            });
        }

        public ELocation GetLocation()
        {
            return _location;
        }

        /// <summary>
        /// Every worker of the entrance calls this when it starts; only the first call switches.
        /// </summary>
        public void GoToAdditionalLocation()
        {
            if (_location != ELocation.AdditionalLocation && !_isSwitching)
            {
                StartCoroutine(Switch(ELocation.AdditionalLocation, new GoToAdditionalLocationCmd()));
            }
        }

        public void GoToMainLocation()
        {
            if (_location == ELocation.AdditionalLocation && !_isSwitching)
            {
                StartCoroutine(Switch(ELocation.ReturnMainLocation, new GoToMainLocationCmd()));
            }
        }

        IEnumerator Switch<T>(ELocation location, T cmd)
        {
            _isSwitching = true;
            Publish(new SwitchLocationCmd { FadeIn = fadeIn, Fade = fade, FadeOut = fadeOut });
            yield return new WaitForSeconds(fadeIn);
            _location = location;
            _isSwitching = false;
            Publish(cmd);
        }
    }
}
