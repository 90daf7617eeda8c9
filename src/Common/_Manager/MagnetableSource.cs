/*
 * Splits a numeric total into weighted Magnetable objects, spawns them over time around a rect
 * transform, and reports each weight when one reaches the destination collider.
 * SpawnABunchOfMagnetables works out the count and per-item weight, then the SpawnMany coroutine
 * calls SpawnOne at random intervals. SpawnOne reuses an inactive item through GetFromPool or
 * instantiates a new one and adds it to the pool. MagnetCollision fires the stored callback and
 * the UnityEvent, and can deactivate the item so it becomes reusable. A single callback field is
 * shared, so each new batch replaces the callback that earlier items report to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class MagnetableSource : MonoBehaviour
{
      [Header("Magnetable Source")]
      [SerializeField] private RectTransform sourceTransform;

      [Header("Spawned Objects")]
      [SerializeField] private Magnetable spawnedObject;
      [SerializeField] private Magnetable negativeSpawnedObject;

      [Header("2D Effectors")]
      [SerializeField] private Effector2D[] linkedEffectors;

      [Header("Destination")]
      [SerializeField] private Collider2D destinationCollider;

      private Action<int> magnetCollisionCallback;

      private int groupId;

      [Header("Spawning Position")]
      [SerializeField] private float randomPositionRadius = 150f;
      [SerializeField] [Range(0f, 1f)] private float minRadiusDistanceSpawn = 0.4f;

      [Header("Spawning delays")]
      [SerializeField] private float delayBeforeFirstSpawn = 0.1f;
      [SerializeField] private Vector2 delayBetweenSpawn = new Vector2(0.1f, 0.2f);
      [SerializeField] private Vector2 activationDelayRange = new Vector2(0f, 0.5f);
      [SerializeField] private bool deactivateOnCollision = true;

      [SerializeField] private UnityEvent onMagnetCollision = new UnityEvent();

      private List<Magnetable> poolItems = new List<Magnetable>();

      /// <summary>
      /// A new random delay is drawn on every read and clamped to zero or more, so a range reaching
      /// below zero gives some items no delay.
      /// </summary>
      private float activationDelay
      {
            get { return Mathf.Max(0f, UnityEngine.Random.Range(activationDelayRange.x, activationDelayRange.y)); }
      }

      public event UnityAction OnMagnetCollision
      {
            add { onMagnetCollision.AddListener(value); }
            remove { onMagnetCollision.RemoveListener(value); }
      }

      /// <summary>
      /// Layer of the destination collider's game object; reads destinationCollider without a null
      /// check.
      /// </summary>
      public int DestinationLayer { get { return destinationCollider.gameObject.layer; } }

      void Start()
      {
      }

      private void OnEnable()
      {
            ToggleEffector(true);
      }
      
      //-----------------------------------------------------------------------      
      public void SpawnStuff()
      {
            // Traced: 3865 / 10 floors to 386, which is clamped to the maximum of 50. Each item
            // then weighs 3865 / 50 = 77, and the remainder of 15 goes to the last item.
            SpawnABunchOfMagnetables(3865, 10f, new Vector2(5, 50), null, null);
      }

      public void SpawnABunchOfMagnetables(int rawValue, float ratio, Vector2 minMax, MonoBehaviour parent = null, Action<int> callback = null)
      {
            int value = rawValue;
            int nbSpawn = 1;
            int additionalWeight = 0;
            magnetCollisionCallback = callback;

            // Without a positive ratio, or when rawValue does not exceed it, one item carries the
            // whole rawValue, negative values included. Otherwise the count is rawValue / ratio
            // clamped to minMax, and the remainder is kept so the weights add back to rawValue.
            if (rawValue > ratio && ratio > 0)
            {
                  nbSpawn = Mathf.FloorToInt(((float)rawValue/ratio));
                  nbSpawn = Mathf.Min(nbSpawn, (int)minMax.y);
                  nbSpawn = Mathf.Max(nbSpawn, (int)minMax.x);

                  value = Mathf.FloorToInt((float)rawValue / (float)nbSpawn);
                  additionalWeight = rawValue % nbSpawn;
            }

            // Every item of one batch carries the same group id; the counter advances once per
            // call.
            var attr = new MagnetableAttributes()
            {
                  id = groupId++,
                  target = this,
                  weight = value
            };

            // Running the coroutine on a given parent lets spawning go on while this object is
            // inactive. With no parent and this object inactive, nothing is spawned.
            if (parent != null)
                  parent.StartCoroutine(SpawnMany(nbSpawn, attr, additionalWeight));
            else if (gameObject.activeInHierarchy)
                  StartCoroutine(SpawnMany(nbSpawn, attr, additionalWeight));
      }
      
      public IEnumerator SpawnMany(int nbSpawn, MagnetableAttributes attr, int additionalWeight = 0)
      {
            yield return new WaitForSeconds(delayBeforeFirstSpawn);

            for (int i = 0; i < nbSpawn; i++)
            {
                  // Only the final item receives the remainder of the integer division.
                  if (i == nbSpawn - 1) attr.weight += additionalWeight;
                  SpawnOne(attr);
                  yield return new WaitForSeconds(UnityEngine.Random.Range(delayBetweenSpawn.x, delayBetweenSpawn.y));
            }
      }

      private void SpawnOne(MagnetableAttributes attr)
      {
            // A new instance is made only when the pool has no reusable item.
            if (spawnedObject != null && GetFromPool(attr) == false)
            {
                  Magnetable mo;
                  if (attr.weight < 0 && negativeSpawnedObject != null)
                        mo = Instantiate(negativeSpawnedObject);
                  else
                        mo = Instantiate(spawnedObject);

                  mo.transform.SetParent(sourceTransform);
                  mo.transform.localPosition = GetStartPosition();
                  mo.transform.localScale = Vector3.one;
                  mo.Init(attr, this.gameObject.layer, activationDelay);

                  poolItems.Add(mo);
            }
      }

      public bool GetFromPool(MagnetableAttributes attr)
      {
            foreach (var magnetable in poolItems)
            {
                  // Only inactive items can be reused. When a negative prefab is set, the sign of
                  // the old weight must match the new one, so the two prefabs are never swapped.
                  if (!magnetable.gameObject.activeInHierarchy
                        && (negativeSpawnedObject == null || (magnetable.Attributes.weight < 0) == (attr.weight < 0)))
                  {
                        magnetable.transform.localPosition = GetStartPosition();
                        magnetable.Init(attr, this.gameObject.layer, activationDelay);
                        magnetable.gameObject.SetActive(true);
                        return true;
                  }
            }
            return false;
      }
            
      //-----------------------------------------------------------------------
      private Vector2 GetStartPosition()
      {
            // A point inside the unit circle is pushed out to at least the minimum ratio. With 0.4
            // and a radius of 150, items land between 60 and 150 local units from the centre.
            Vector2 pos = UnityEngine.Random.insideUnitCircle;
            float mag = pos.magnitude;

            if (mag < minRadiusDistanceSpawn)
            {
                  pos = pos.normalized * minRadiusDistanceSpawn;
            }

            return pos * randomPositionRadius;
      }

      public bool MagnetCollision(Magnetable magnetable, Collider2D collider = null)
      {
            // A null collider counts as arrival, so callers can report a hit without naming a
            // collider.
            if (collider == null || collider == destinationCollider)
            {
                  if (magnetCollisionCallback != null)
                        magnetCollisionCallback(magnetable.Attributes.weight);

                  if (onMagnetCollision != null)
                        onMagnetCollision.Invoke();

                  // Deactivating the item is what makes it available again to GetFromPool.
                  if (deactivateOnCollision)
                        magnetable.gameObject.SetActive(false);
                  return true;
            }
            return false;
      }

      //-----------------------------------------------------------------------
      private void ToggleEffector(bool isActive = true)
      {
            // With none assigned, the child effectors are found and stored in the field, so the
            // lookup is skipped on later calls.
            if (linkedEffectors == null || linkedEffectors.Length == 0)
                  linkedEffectors = gameObject.GetComponentsInChildren<Effector2D>();

            if (linkedEffectors != null)
            {
                  foreach (var effector in linkedEffectors)
                        if (effector != null)
                              effector.gameObject.SetActive(isActive);
            }
      }

      private void OnDisable()
      {
            // Disabling the source turns the linked effectors' game objects off; OnEnable turns
            // them back on.
            ToggleEffector(false);
      }
}
