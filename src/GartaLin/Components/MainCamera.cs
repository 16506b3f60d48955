/*
 * Shakes the camera on ShakeCameraCmd events and moves it between two areas on SwitchLocationCmd
 * events. Both kinds of shake share one cooldown: a shake starts only once _timeout has run down,
 * then resets it to MaxTimeout, and Update counts it down each frame. Location switches alternate
 * direction based on the last requested area. They shift the camera 20 units after the fade-in
 * wait but do no fading here.
 */
using System.Collections;
using GartaLin.Services;
using UniRx;
using UnityEngine;

namespace GartaLin.Components
{
	public class ShakeCameraCmd
	{
		public float ShakeTime;
	}
	
	public class MainCamera : uFrame.Kernel.SystemServiceMonoBehavior
	{
		public float MaxTimeout = 3.0f;
		
		private float _timeout;
		private LocationService.ELocation _state = LocationService.ELocation.MainLocation;
		
		public override void Setup()
		{
			base.Setup();
			this.OnEvent<ShakeCameraCmd>().Subscribe(x => ShakeTimeout(x.ShakeTime));
			this.OnEvent<SwitchLocationCmd>().Subscribe(SwitchLocation);
		}
		
		public void Shake()
		{
			// Fixed 0.5 s shake. While cooling down, such as within 3 s of the last shake by
			// default, calls are dropped rather than queued.
			if (_timeout <= 0)
			{
				iTween.ShakePosition(gameObject, Vector3.one * 0.1f, 0.5f);
				_timeout = MaxTimeout;
			}
		}
		
		public void ShakeTimeout(float time)
		{
			if (_timeout <= 0)
			{
				iTween.ShakePosition(gameObject, Vector3.one * 0.1f, time);
				_timeout = MaxTimeout;
			}
		}
		
		public void Update()
		{
			if (_timeout > 0)
			{
				_timeout -= Time.deltaTime;
			}
		}

        public void SwitchLocation(SwitchLocationCmd cmd)
        {
			// _state flips as soon as a coroutine starts, so a second command during a switch
			// already goes the other way.
			switch(_state)
            {
                case LocationService.ELocation.MainLocation:
                    StartCoroutine(GoToAdditionalLocation(cmd));
                break;
                case LocationService.ELocation.AdditionalLocation:
                    StartCoroutine(GoToMainLocation(cmd));
                break;
            }
        }

        public IEnumerator GoToMainLocation(SwitchLocationCmd cmd)
        {            
            _state = LocationService.ELocation.MainLocation;
            yield return new WaitForSeconds(cmd.FadeIn);
            // Same step and waits as InterfaceCamera, so both cameras move at the same moment for
            // the same command.
            transform.position += Vector3.up * 20;
            yield return new WaitForSeconds(cmd.Fade);
            
            yield return new WaitForSeconds(cmd.FadeOut);
        }

        public IEnumerator GoToAdditionalLocation(SwitchLocationCmd cmd)
        {
            _state = LocationService.ELocation.AdditionalLocation;
            yield return new WaitForSeconds(cmd.FadeIn);
            transform.position += Vector3.down * 20;
            yield return new WaitForSeconds(cmd.Fade);
            
            yield return new WaitForSeconds(cmd.FadeOut);
        }
	}
}
