/*
 * Emits simple particles as child Image objects under this RectTransform. _Spawn waits
 * m_startDelayS and then emits randomly varied bursts with a random pause between them. It stops
 * after m_shots bursts, or never stops when m_shots is 0 or less. Update moves every particle each
 * frame and destroys those whose lifetime has run out. Play starts a single spawner, and Stop,
 * also called from OnDisable, ends it and destroys all live particles.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class PseudoParticleSystemUI : MonoBehaviour {
    /// <summary>
    /// This is a struct, so Update changes a copy and must write it back into the list.
    /// </summary>
    public struct Particle {
        public float                RemainingLifeTimeS;
        public float                MaxLifeTimeS;
        public Vector2              DirNormalized;
        public float                Speed;
        public float                DecelerationFactor;
        public Image                Image;
        public RectTransform        Transform;

        public Particle(float lifeTimeS, Vector2 dir, float speed, float decel, Image image, RectTransform transform) {
            RemainingLifeTimeS = MaxLifeTimeS = lifeTimeS;
            // Update adds m_additionalForces to this vector each frame, so after the first frame
            // its length can differ from 1.
            DirNormalized = dir.normalized;
            Speed = speed;
            DecelerationFactor = decel;
            Image = image;
            Transform = transform;
        }
    }

    [SerializeField]
    private Color m_particleColor = Color.white;
    [SerializeField]
    private Sprite m_particleSprite;
    [SerializeField]
    private float                           m_maxLifeTimeS = .5f;
    [SerializeField]
    private Vector2                         m_additionalForces = Vector2.zero;
    [SerializeField]
    private float                           m_defaultSpeed = 1f;
    /// <summary>
    /// Angles are measured from straight up, because _Spawn adds 90 degrees. Example: -30 and 30
    /// give directions between 60 and 120 degrees, a cone around up.
    /// </summary>
    [SerializeField]
    [Range(-180f, 0f)]
    private float                           m_angleLeft;
    [SerializeField]
    [Range(0f, 180f)]
    private float                           m_angleRight;
    [SerializeField]
    private int                             m_defaultSpawnAmount = 5;
    [SerializeField]
    [Range(0f, 10f)]
    private float                           m_defaultDelayS = .1f;
    /// <summary>
    /// Speed is multiplied by this once per frame. Example: 0.9 leaves 0.9^10, about 0.35 of the
    /// speed, after ten frames.
    /// </summary>
    [SerializeField]
    [Range(0.01f, 1f)]
    private float                           m_defaultDecelerationFactor;
    [SerializeField]
    private Vector2                         m_defaultSize = Vector2.one * 40f;
    [SerializeField]
    [Range(0f, 1f)]
    private float                           m_globalVariationPC = .1f;
    [SerializeField]
    private bool                            m_autoPlay = true;
    [SerializeField]
    private float                           m_startDelayS = 1f;
    [SerializeField]
    private int                             m_shots;
    /// <summary>
    /// Within a burst, spawning pauses one frame after every this-many particles. Example: 20 with
    /// 45 particles pauses after the 20th and the 40th.
    /// </summary>
    [SerializeField]
    private int                             m_particlesFrameSkip = 20;

    private bool m_isPlaying;
    private System.Collections.Generic.List<Particle>           m_particles = new System.Collections.Generic.List<Particle>();

    private void OnEnable() {
        if (!m_autoPlay) {
            return;
        }
        Play();
    }

    private void OnDisable() {
        Stop();
    }

    public void Play() {
        // This guard stops a second Play from starting a parallel spawner.
        if(m_isPlaying) {
            return;
        }
        m_isPlaying = true;
        StartCoroutine(_Spawn());
    }

    public void Stop() {
        StopAllCoroutines();
        m_isPlaying = false;

        Particle particle;
        // The i--, i++ step leaves i at 0, so each pass removes the first particle until the list
        // is empty.
        for (int i = 0; i < m_particles.Count; i--, i++) {
            particle = m_particles[i];
            particle.Image = null;
            // DestroyImmediate removes the object at once, not at the end of the frame.
            DestroyImmediate(particle.Transform.gameObject);
            particle.Transform = null;
            m_particles.RemoveAt(i);
        }
    }

	private void Update () {
        float deltaTime = Time.deltaTime;
        Particle particle;
        bool forceDestroy;
        
        for (int i = 0; i < m_particles.Count; ++i) {
            particle = m_particles[i];
            
			// Lifetime counts down in seconds, but the movement below is applied per frame without
			// deltaTime, so Speed is in units per frame.
			particle.RemainingLifeTimeS -= deltaTime;
			if (particle.RemainingLifeTimeS <= 0f) {
                forceDestroy = true;
				particle.RemainingLifeTimeS = 0f;
			} else {
                forceDestroy = false;
			}

            // An expiring particle still moves once on its last frame before it is destroyed.
            particle.Transform.anchoredPosition += (particle.DirNormalized * particle.Speed);
            particle.DirNormalized += m_additionalForces;
            particle.Speed *= particle.DecelerationFactor;

            if (forceDestroy) {
                particle.Image = null;
                DestroyImmediate(particle.Transform.gameObject);
                particle.Transform = null;
                m_particles.RemoveAt(i);
                // Stepping back after RemoveAt stops the next particle from being skipped.
                i--;
            } else {
                // Writes the changed struct copy back into the list.
                m_particles[i] = particle;
            }
        }
    }

    private IEnumerator _Spawn() {
        float minPc = 1f - m_globalVariationPC;
        Vector2 dir = Vector2.zero;
        Vector2 size = Vector2.one;
        yield return new WaitForSeconds(m_startDelayS);

        int shots = m_shots;
        // A shot count of 0 or less means bursts repeat until Stop.
        bool shouldLoop = shots <= 0;
        while (true) {
            int amount = Mathf.RoundToInt(Random.Range(minPc, 1f) * m_defaultSpawnAmount);
            for (int i = 0; i < amount; ++i) {
                
                float lifeTimeS = Random.Range(minPc, 1f) * m_maxLifeTimeS;
                // Example: a random value of 0 becomes 90 degrees, so the direction is (0, 1),
                // straight up.
                float angle = (Random.Range(m_angleLeft, m_angleRight) + 90f) * Mathf.Deg2Rad;
                float speed = Random.Range(minPc, 1f) * m_defaultSpeed;
                float sizeFactor = Random.Range(minPc, 1f);
                size.x = sizeFactor * m_defaultSize.x;
                size.y = sizeFactor * m_defaultSize.y;

                dir.x = Mathf.Cos(angle);
                dir.y = Mathf.Sin(angle);

                GameObject particleGo = new GameObject();
                RectTransform transform = particleGo.AddComponent<RectTransform>();
                Image particleImage = particleGo.AddComponent<Image>();

				particleImage.sprite = m_particleSprite;
				particleImage.raycastTarget = false;
				particleImage.color = m_particleColor;

                transform.sizeDelta = size;
                // Passing false keeps the local values, and the zero anchored position places the
                // particle on its anchor inside this object.
                transform.SetParent(this.transform, false);
                transform.anchoredPosition = Vector2.zero;

				m_particles.Add(new Particle(lifeTimeS, dir, speed, m_defaultDecelerationFactor, particleImage, transform));

                if ((i+1) % m_particlesFrameSkip == 0) {
                    yield return null;
                }
            }

            if (!shouldLoop) {
                --shots;
                if (shots <= 0) {
                    // Clearing the flag lets a later Play start a new spawner.
                    m_isPlaying = false;
                    yield break;
                }
            }

            // The pause is random, between minPc*m_defaultDelayS and m_defaultDelayS.
            yield return new WaitForSeconds(Random.Range(minPc, 1f) * m_defaultDelayS);
        }
    }
}
