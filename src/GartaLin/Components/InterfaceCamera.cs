using UnityEngine;
using System.Collections;
using GartaLin.Services;
using GartaLin;
using UniRx;

namespace GartaLin.Components
{
	/// <summary>
	/// Moves the UI camera between the two map areas, hiding the jump behind a screen fade driven
	/// by SwitchLocationCmd.
	/// </summary>
	public class InterfaceCamera : uFrame.Kernel.SystemServiceMonoBehavior
	{
        LocationService.ELocation _state = LocationService.ELocation.MainLocation;
        public UIFade UiFade;

        public override void Setup()
        {
            base.Setup();
            this.OnEvent<SwitchLocationCmd>().Subscribe(SwitchLocation);
        }

        public void SwitchLocation(SwitchLocationCmd cmd)
        {
            // Direction follows the last area asked for; _state changes as the fade-in starts.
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
            UiFade.FadeIn(cmd.FadeIn);
            
            yield return new WaitForSeconds(cmd.FadeIn);
            // The 20-unit jump happens only once the screen is fully faded in, so the move is
            // never visible.
            // The main area sits 20 units above the additional one; MainCamera uses the same step.
            transform.position += Vector3.up * 20;
            yield return new WaitForSeconds(cmd.Fade);
            UiFade.FadeOut(cmd.FadeOut);
            
            yield return new WaitForSeconds(cmd.FadeOut);
        }

        public IEnumerator GoToAdditionalLocation(SwitchLocationCmd cmd)
        {
            _state = LocationService.ELocation.AdditionalLocation;
            UiFade.FadeIn(cmd.FadeIn);

            yield return new WaitForSeconds(cmd.FadeIn);
            transform.position += Vector3.down * 20;
            yield return new WaitForSeconds(cmd.Fade);
            UiFade.FadeOut(cmd.FadeOut);
            
            yield return new WaitForSeconds(cmd.FadeOut);
        }

    }
}
