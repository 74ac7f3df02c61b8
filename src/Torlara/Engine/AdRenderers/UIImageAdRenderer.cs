namespace Torlara.Engine.AdRenderers
{
	using UnityEngine;
	using UnityEngine.UI;
	using UnityEngine.EventSystems;

	/// <summary>
	/// Shows the cached image ad of its creative tag, counts the exposure while it shows, hides
	/// once the exposure is above the cap, and reports a tap as a click.
	/// </summary>
	[
		DisallowMultipleComponent,
		RequireComponent(typeof(Image)),
		RequireComponent(typeof(UIImageAdReshaper))
	]
	public class UIImageAdRenderer : MonoBehaviour, IPointerClickHandler
	{
		/// <summary>
		/// One of CreativeTagGlossary.tags.
		/// </summary>
		[SerializeField]
		private string creativeTag;

		private bool hasImage;

		void Start()
		{
			AdCache.LoadImage(creativeTag, OnImageCached);
		}

		void OnImageCached(Texture2D texture)
		{
			GetComponent<Image>().sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
			hasImage = true;
			GetComponent<UIImageAdReshaper>().SetRatio((float)texture.width / texture.height);
		}

		void FixedUpdate()
		{
			if(!hasImage)
				return;

			Sdk.IncrementExposureDuration();

			if(Sdk.IsExposureAboveCap())
				this.gameObject.SetActive(false);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			if(!hasImage)
				return;

			Sdk.ReportClickAndOpenLink(creativeTag);
		}
	}
}
