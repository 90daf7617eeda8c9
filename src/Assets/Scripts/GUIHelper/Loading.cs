using Helper.Extensions;
using UnityEngine;
using UnityEngine.UI;

namespace GUIHelper
{
	public class Loading : MonoBehaviour
	{
		public static Loading Instance = null;

		public RectTransform loadingWheel;
		public RawImage loadingSplashRaw;
		public RawImage loadingWheelRaw;
		public RawImage loadingLogoRaw;

		public Text percent;
		public Text step;

		public bool _instant;

		void Awake()
		{
			if (Instance == null)
			{
				//if not, set instance to this
				Instance = this;
			}
			//If instance already exists and it's not this:
			else if (Instance != this)
			{
				//Then destroy this. This enforces our singleton pattern.
				Destroy(gameObject);
			}

		}
		void Start()
		{
			if (_instant)
			{
				Finish();
			}
		}

		private void OnEnable()
		{

		}

		// Update is called once per frame
		void Update()
		{
			Vector3 angle = loadingWheel.eulerAngles;
			angle.z += -50 * Time.deltaTime;
			loadingWheel.eulerAngles = angle;
		}


		public void setPercent(float progress)
		{
			percent.text = progress.ToString("n0") + "%";
		}

		public void setStep(string value)
		{
			step.text = value;
		}

		public void Finish()
		{
			InvokeRepeating("Hide",1f, 0.01f);
			Invoke("Hide", 2f);
		}

		void Hide()
		{
			Color fade = (Color.white);
			fade.a *= .98f;
			loadingSplashRaw.color *= fade;
			loadingWheelRaw.color *= fade;
			loadingLogoRaw.color *= fade;
			percent.color *= fade;
			step.color *= fade;
			if (loadingSplashRaw.color.a < 0.02)
			{
				CancelInvoke();
				gameObject.SetActive(false);
			}
		}

		public void Show(bool instant = false)
		{
			if (gameObject.activeSelf) return;
			loadingSplashRaw.color = new Color(loadingSplashRaw.color.r, loadingSplashRaw.color.g, loadingSplashRaw.color.b, 1);
			loadingWheelRaw.color = new Color(loadingWheelRaw.color.r, loadingWheelRaw.color.g, loadingWheelRaw.color.b, 1);
			loadingLogoRaw.color = new Color(loadingLogoRaw.color.r, loadingLogoRaw.color.g, loadingLogoRaw.color.b, 1);
			percent.color = new Color(percent.color.r, percent.color.g, percent.color.b, 1);
			step.color = new Color(step.color.r, step.color.g, step.color.b, 1);

			percent.text = string.Empty;
			step.text = string.Empty;

			gameObject.SetActive(true);
			if (instant)
			{
				Finish();
			}
		}
	}
}
