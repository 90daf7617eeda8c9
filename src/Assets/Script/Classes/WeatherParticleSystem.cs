/*
 * Keeps a rain and snow particle rig centred on an assigned camera and switches between the two
 * emitters, scaling the rain's emission rate by an intensity. A 2D wind direction and speed drive
 * a WindZone's rotation and strength. Camera must be assigned before the first Update, because
 * Update reads its position every frame.
 */
using UnityEngine;

namespace Natural
{
    public class WeatherParticleSystem : MonoBehaviour
    {
        public ParticleSystem rain;
        public ParticleSystem snow;

        public WindZone wind;

        private Transform _camera;
        public Transform Camera
        {
            get => _camera;
            set => _camera = value;
        }

        private Quaternion _rotationByWind;
        private float originalRainRate;

        void Start()
        {
            _rotationByWind = new Quaternion();
            // Base rain rate that Rainy scales: an intensity of 0.5 gives 10000 * 0.5 = 5000
            // particles per second.
            originalRainRate = 10000;
        }

        void Update()
        {
            transform.position = Camera.position;
        }

        public void UpdateWindData(Vector2 direction, float velocity)
        {
            if (wind == null)
            {
                return;
            }

            // The 2D direction maps onto the horizontal XZ plane, so (1, 0) faces world +X and (0,
            // 1) faces world +Z.
            _rotationByWind = Quaternion.LookRotation(new Vector3(direction.x, 0, direction.y));
            wind.transform.rotation = _rotationByWind;
            // The zone's main strength is half the given velocity, so a velocity of 10 yields
            // windMain 5.
            wind.windMain = velocity * 0.5f;
        }

        public void Sunny()
        {
            rain.Stop();
            snow.Stop();
        }

        public void Rainy(float intensity = 0.5f)
        {
            rain.Play();
            // The emission module and its rate curve are struct values, so the edited curve has to
            // be assigned back below or the change is lost.
            var emisison = rain.emission;
            var curve = emisison.rateOverTime;
            curve.mode = ParticleSystemCurveMode.Constant;
            float maxRate = originalRainRate * intensity;
            // Setting min and max to the same value gives a fixed rate instead of a random range.
            curve.constantMax = maxRate;
            curve.constantMin = maxRate;
            emisison.rateOverTime = curve;
            snow.Stop();
        }

        public void Snowy()
        {
            rain.Stop();
            snow.Play();
        }
    }
}
