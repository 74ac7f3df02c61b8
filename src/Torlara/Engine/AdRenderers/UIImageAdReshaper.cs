/*
 * Keeps a RectTransform's AspectRatioFitter set to a ratio given through SetRatio, re-applying the
 * fitter's mode and ratio and resetting localScale to one on every Update, in edit mode as well as
 * play mode. The fitter is hidden from the Inspector and is fetched, or added if absent, through
 * the _Fitter property.
 */
namespace Torlara.Engine.AdRenderers
{
	using UnityEngine;
	using UnityEngine.UI;

	[
		ExecuteInEditMode,
		DisallowMultipleComponent,
		RequireComponent(typeof(RectTransform)),
		RequireComponent(typeof(AspectRatioFitter))
	]
	internal class UIImageAdReshaper : MonoBehaviour
	{
		/// <summary>
		/// Stays 0 until SetRatio gives a value, and while it is 0 ForceRatio leaves the fitter
		/// untouched.
		/// </summary>
		private float ratio;
		private AspectRatioFitter _fitter;
		private RectTransform _rectTransform;

		internal TorlaraAspectMode aspectMode;

		void OnEnable()
		{
			_Fitter.hideFlags = HideFlags.HideInInspector;
		}

		void OnDisable()
		{
			// The component turns itself back on whenever it is disabled, so its Update keeps
			// enforcing the ratio and scale.
			this.enabled = true;
		}

		internal void SetRatio(float ratio)
		{
			this.ratio = ratio;
			Update();

			// Deactivating and reactivating the GameObject makes Unity call OnDisable and OnEnable
			// on its components.
			this.gameObject.SetActive(false);
			this.gameObject.SetActive(true);
		}

		void Update()
		{
			ForceRatio();
			ForceScale();
		}

		void ForceRatio()
		{
			if(ratio == 0)
				return;

			// Maps the two TorlaraAspectMode values onto Unity's matching AspectRatioFitter modes.
			if(aspectMode == TorlaraAspectMode.HeightControlsWidth)
				_Fitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
			else
			if(aspectMode == TorlaraAspectMode.WidthControlsHeight)
				_Fitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
			else
			{
				_Fitter.aspectMode = AspectRatioFitter.AspectMode.FitInParent;

				if(aspectMode == TorlaraAspectMode.WidthControlsHeight)
					_Fitter.aspectMode = AspectRatioFitter.AspectMode.WidthControlsHeight;
				else
					_Fitter.aspectMode = AspectRatioFitter.AspectMode.HeightControlsWidth;
			}

			if(_Fitter.aspectRatio != ratio)
				_Fitter.aspectRatio = ratio;
		}

		void ForceScale()
		{
			this.transform.localScale = Vector3.one;
		}

		private AspectRatioFitter _Fitter
		{
			get
			{
				// An existing fitter is looked up first, and one is added only if none is found.
				if(_fitter.IsNull())
					_fitter = GetComponent<AspectRatioFitter>();
				if(_fitter.IsNull())
					_fitter = this.gameObject.AddComponent<AspectRatioFitter>();

				return _fitter;
			}
		}

		internal enum TorlaraAspectMode
		{
			WidthControlsHeight,
			HeightControlsWidth
		}
	}
}
