/*
 * Maps four weather states onto three sky controllers and the rain or snow particles, and records
 * the active state in currentWeather. If Helper.SceneIndex.skyController is not yet available, a
 * request is stored in m_pushedWeather instead, with the intensity for rain, and OnEnable replays
 * it. LoopWeather steps through sunny, cloudy, rainy, snowy and back to sunny. ReupdateWeather
 * reapplies the current state.
 */
using System;
using TMPro;
using UnityEngine;

namespace Natural
{
    [Serializable]
    public class Weather : ControlledSetupEntity
    {
        public WeatherParticleSystem weatherParticleSystem { get; private set; }

        public enum WEATHER
        {
            SUNNY,
            CLOUDY,
            RAINY,
            SNOWY
        }

        public WEATHER currentWeather;

        /// <summary>
        /// Holds a weather request deferred while no sky controller exists; null means nothing is
        /// pending.
        /// </summary>
        private WEATHER? m_pushedWeather;
        private float m_pushedIntensity;

        public AzureSky_Controller clearSky;
        public AzureSky_Controller cloudySky;
        public AzureSky_Controller rainySky;

        private void Awake()
        {
            weatherParticleSystem = GetComponentInChildren<WeatherParticleSystem>();
            // Requires a camera tagged MainCamera when Awake runs.
            weatherParticleSystem.Camera = UnityEngine.Camera.main.transform;
            SetSunny();
        }

        private void OnEnable()
        {
            // Replays a deferred request once, then clears it so the next enable does not repeat
            // it.
            if (m_pushedWeather != null)
            {
                SetCustomWeather((WEATHER)m_pushedWeather, m_pushedIntensity);

                m_pushedWeather = null;
                m_pushedIntensity = 0;
            }
        }

        /// <summary>
        /// Rain is reapplied with SetRainy's default 0.5, so a custom rain intensity is not kept.
        /// </summary>
        public void ReupdateWeather()
        {
            if (currentWeather == WEATHER.SUNNY)
                SetSunny();
            else if (currentWeather == WEATHER.CLOUDY)
                SetCloudy();
            else if (currentWeather == WEATHER.RAINY)
                SetRainy();
            else if (currentWeather == WEATHER.SNOWY)
                SetSnowy();
        }

        public void LoopWeather()
        {
            if (currentWeather == WEATHER.SUNNY)
                SetCloudy();
            else if (currentWeather == WEATHER.CLOUDY)
                SetRainy();
            else if (currentWeather == WEATHER.RAINY)
                SetSnowy();
            else if (currentWeather == WEATHER.SNOWY)
                SetSunny();
        }

        public void SetCustomWeather(WEATHER w, float intensity)
        {
            // Set before dispatch, so currentWeather reflects the request even when the set method
            // below defers it.
            currentWeather = w;

            switch (w)
            {
               
                case WEATHER.RAINY:
                    SetRainy(intensity);
                    break;
                case WEATHER.CLOUDY:
                    SetCloudy();
                    break;
                case WEATHER.SNOWY:
                    SetSnowy();
                    break;
                case WEATHER.SUNNY:
                // Any value outside the four named states falls back to sunny.
                default:
                    SetSunny();
                    break;
            }
        }

        public void SetSunny()
        {
            if (Helper.SceneIndex.skyController != null)
            {
                Debug.LogFormat("Setting weather : {0}".ColorTo("7a92ffff"), WEATHER.SUNNY);
                clearSky.gameObject.SetActive(true);
                cloudySky.gameObject.SetActive(false);
                rainySky.gameObject.SetActive(false);

                Helper.SceneIndex.SwitchSkyController(clearSky);

                weatherParticleSystem.Sunny();

                // Only an applied weather updates currentWeather; the deferred branch leaves it
                // unchanged.
                currentWeather = WEATHER.SUNNY;
            }
            else
            {
                m_pushedWeather = WEATHER.SUNNY;
            }
        }

        public void SetCloudy()
        {
            if (Helper.SceneIndex.skyController)
            {
                Debug.LogFormat("Setting weather : {0}".ColorTo("7a92ffff"), WEATHER.CLOUDY);
                clearSky.gameObject.SetActive(false);
                cloudySky.gameObject.SetActive(true);
                rainySky.gameObject.SetActive(false);

                Helper.SceneIndex.SwitchSkyController(cloudySky);

                // Cloudy stops both particle systems the same way sunny does and only changes the
                // sky.
                weatherParticleSystem.Sunny();

                currentWeather = WEATHER.CLOUDY;
            }
            else
            {
                m_pushedWeather = WEATHER.CLOUDY;
            }
        }

        public void SetRainy(float intensityPercentage = 0.5f)
        {
            if (Helper.SceneIndex.skyController)
            {
                Debug.LogFormat("Setting weather : {0}".ColorTo("7a92ffff"), WEATHER.RAINY);
                clearSky.gameObject.SetActive(false);
                cloudySky.gameObject.SetActive(false);
                rainySky.gameObject.SetActive(true);

                Helper.SceneIndex.SwitchSkyController(rainySky);

                weatherParticleSystem.Rainy(intensityPercentage);

                currentWeather = WEATHER.RAINY;
            }
            else
            {
                m_pushedWeather = WEATHER.RAINY;
                // Intensity is stored only for rain, the only state whose particles take it.
                m_pushedIntensity = intensityPercentage;
            }
        }

        public void SetSnowy()
        {
            if (Helper.SceneIndex.skyController)
            {
                Debug.LogFormat("Setting weather : {0}".ColorTo("7a92ffff"), WEATHER.SNOWY);
                clearSky.gameObject.SetActive(false);
                cloudySky.gameObject.SetActive(false);
                // Snow reuses the rainy sky and differs only in which particle system plays.
                rainySky.gameObject.SetActive(true);

                Helper.SceneIndex.SwitchSkyController(rainySky);

                weatherParticleSystem.Snowy();

                currentWeather = WEATHER.SNOWY;
            }
            else
            {
                m_pushedWeather = WEATHER.SNOWY;
            }
        }
    }
}
