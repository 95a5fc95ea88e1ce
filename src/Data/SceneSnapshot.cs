/*
 * Captures and restores the visual state of a scene: actor sprites, the positions and visibility
 * of objects under the Town and Extras containers, and camera filter settings. The static
 * StoreSnapshot reads the live scene into a given instance, and Load writes an instance back into
 * the scene. Both look objects up by tag and use the result directly, so objects tagged Actors,
 * Town, Extras, BackgroundCamera and MainCamera must exist, with the filter components on the
 * cameras. The classes below the main one only hold data and are serializable, so a snapshot can
 * be kept in serialized fields between a store and a later load.
 */
using System;
using System.Collections.Generic;
using Colorful;
using DG.OBSARIX.Enums;
using DG.Outspoken;
using UnityEngine;

namespace DG.OBSARIX.Data
{
    [Serializable]
    public class SceneSnapshot
    {
        public MusicType musicType;
        public DialogueReference dialogueReference = new DialogueReference();
        public SceneType sceneType = SceneType.Dialogue;
        public bool hasWind = true; // set to false if -- for some reason -- we want to disable wind in this scene.

        /// <summary>
        /// Filled from the renderer tagged ActorFemale (maleSnapshot from ActorMale); store and
        /// load change these objects in place and never replace them.
        /// </summary>
        public ActorSnapshot femaleSnapshot = new ActorSnapshot();
        public ActorSnapshot maleSnapshot = new ActorSnapshot();

        /// <summary>
        /// Scene objects under the Town and Extras containers, matched on load by Transform
        /// reference; StoreTransformSnapshots clears and refills these lists on each store.
        /// </summary>
        public List<TransformSnapshot> townSnapshots = new List<TransformSnapshot>();
        public List<TransformSnapshot> extrasSnapshots = new List<TransformSnapshot>();

        /// <summary>
        /// Only hsvFilter of bgCamFilters is stored or loaded, while mainCamFilters uses all four
        /// filter fields; each store replaces those filter objects with new instances.
        /// </summary>
        public CameraFiltersSnapshot bgCamFilters = new CameraFiltersSnapshot();
        public CameraFiltersSnapshot mainCamFilters = new CameraFiltersSnapshot();

        #region Static Methods

        /// <summary>
        /// Writes into the passed snapshot and returns nothing, so fields it does not capture
        /// (music, dialogue, scene type, wind, the unused filters of bgCamFilters) keep their
        /// values.
        /// </summary>
        public static void StoreSnapshot(SceneSnapshot snapshot)
        {
            // Actors
            GameObject actors = GameObject.FindWithTag("Actors");
            // Passing true includes inactive actors, so a hidden actor's state is still recorded.
            // If several renderers share a tag, each writes into the same ActorSnapshot and the
            // last one found wins.
            SpriteRenderer[] renderers = actors.transform.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var actor in renderers) {
                if (actor.tag == "ActorFemale") {
                    snapshot.StoreActorSnapshot(actor, snapshot.femaleSnapshot);
                } else if (actor.tag == "ActorMale") {
                    snapshot.StoreActorSnapshot(actor, snapshot.maleSnapshot);
                }
            }

            // Town transforms
            Transform town = GameObject.FindWithTag("Town").transform;
            snapshot.StoreTransformSnapshots(town, snapshot.townSnapshots);

            // Extras transforms
            Transform extras = GameObject.FindWithTag("Extras").transform;
            snapshot.StoreTransformSnapshots(extras, snapshot.extrasSnapshots);

            // Camera filters
            CameraFiltersSnapshot camFilters = snapshot.bgCamFilters;
            GameObject bgCam = GameObject.FindWithTag("BackgroundCamera");
            HueSaturationValue hsv = bgCam.GetComponent<HueSaturationValue>();
            camFilters.hsvFilter = new HSVSnapshot(hsv.enabled, hsv.MasterHue, hsv.MasterSaturation, hsv.MasterValue);

            // camFilters is only a reference to the snapshot's own filter holder, so assigning its
            // fields writes straight into the snapshot.
            camFilters = snapshot.mainCamFilters;
            GameObject mainCam = GameObject.FindWithTag("MainCamera");
            PhotoFilter photoFilter = mainCam.GetComponent<PhotoFilter>();
            camFilters.photoFilter = new PhotoFilterSnapshot(
                photoFilter.enabled, photoFilter.Color, photoFilter.Density
            );
            HueFocus hueFocusFilter = mainCam.GetComponent<HueFocus>();
            camFilters.hueFocusFilter = new HueFocusSnapshot(
                hueFocusFilter.enabled, hueFocusFilter.Hue, hueFocusFilter.Range, hueFocusFilter.Boost, hueFocusFilter.Amount
            );
            hsv = mainCam.GetComponent<HueSaturationValue>();
            camFilters.hsvFilter = new HSVSnapshot(hsv.enabled, hsv.MasterHue, hsv.MasterSaturation, hsv.MasterValue);
            GradientRamp gradientRampFilter = mainCam.GetComponent<GradientRamp>();
            camFilters.gradientRampFilter = new GradientRampSnapshot(
                gradientRampFilter.enabled, gradientRampFilter.RampTexture, gradientRampFilter.Amount
            );
        }

        #endregion

        #region Public Methods

        public void Load()
        {
            // Actors
            GameObject actors = GameObject.FindWithTag("Actors");
            // Includes inactive renderers so that an actor hidden now can be made visible again by
            // LoadActorSnapshot.
            SpriteRenderer[] renderers = actors.transform.GetComponentsInChildren<SpriteRenderer>(true);
            foreach (var actor in renderers) {
                if (actor.tag == "ActorFemale") {
                    LoadActorSnapshot(actor, femaleSnapshot);
                } else if (actor.tag == "ActorMale") {
                    LoadActorSnapshot(actor, maleSnapshot);
                }
            }

            // Town transforms
            Transform town = GameObject.FindWithTag("Town").transform;
            LoadTransformSnapshots(town, townSnapshots);

            // Extras transforms
            Transform extras = GameObject.FindWithTag("Extras").transform;
            LoadTransformSnapshots(extras, extrasSnapshots);

            // Camera filters
            CameraFiltersSnapshot camFilters = bgCamFilters;
            GameObject bgCam = GameObject.FindWithTag("BackgroundCamera");
            HueSaturationValue hsv = bgCam.GetComponent<HueSaturationValue>();
	        // Load expects hsvFilter here and all four main-camera filter objects below to be
	        // non-null, as StoreSnapshot leaves them; each enabled flag and parameter is copied
	        // back field by field.
	        hsv.enabled = camFilters.hsvFilter.enabled;
		    hsv.MasterHue = camFilters.hsvFilter.hue;
		    hsv.MasterSaturation = camFilters.hsvFilter.saturation;
		    hsv.MasterValue = camFilters.hsvFilter.value;

            camFilters = mainCamFilters;
            GameObject mainCam = GameObject.FindWithTag("MainCamera");
            // PhotoFilter
            PhotoFilter photoFilter = mainCam.GetComponent<PhotoFilter>();
            photoFilter.enabled = camFilters.photoFilter.enabled;
            photoFilter.Color = camFilters.photoFilter.color;
	        photoFilter.Density = camFilters.photoFilter.value;
            // HueFocus
            HueFocus hueFocus = mainCam.GetComponent<HueFocus>();
            hueFocus.enabled = camFilters.hueFocusFilter.enabled;
            hueFocus.Hue = camFilters.hueFocusFilter.hue;
            hueFocus.Range = camFilters.hueFocusFilter.range;
            hueFocus.Boost = camFilters.hueFocusFilter.boost;
		    hueFocus.Amount = camFilters.hueFocusFilter.value;
            // HueSaturationValue
            hsv = mainCam.GetComponent<HueSaturationValue>();
            hsv.enabled = camFilters.hsvFilter.enabled;
		    hsv.MasterHue = camFilters.hsvFilter.hue;
		    hsv.MasterSaturation = camFilters.hsvFilter.saturation;
		    hsv.MasterValue = camFilters.hsvFilter.value;
            // GradientRamp
            GradientRamp gradientRamp = mainCam.GetComponent<GradientRamp>();
            gradientRamp.enabled = camFilters.gradientRampFilter.enabled;
            gradientRamp.RampTexture = camFilters.gradientRampFilter.texture;
		    gradientRamp.Amount = camFilters.gradientRampFilter.value;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Position is stored in world space and scale in local space; visible is the object's own
        /// active flag, not whether its parents are active.
        /// </summary>
        void StoreActorSnapshot(SpriteRenderer actor, ActorSnapshot snapshot)
        {
            snapshot.visible = actor.gameObject.activeSelf;
            snapshot.position = actor.transform.position;
            snapshot.scale = actor.transform.localScale;
            snapshot.sprite = actor.sprite;
            snapshot.sortingOrder = actor.sortingOrder;
        }

        void LoadActorSnapshot(SpriteRenderer actor, ActorSnapshot snapshot)
        {
            actor.gameObject.SetActive(snapshot.visible);
            actor.transform.position = snapshot.position;
            actor.transform.localScale = snapshot.scale;
            actor.sprite = snapshot.sprite;
            actor.sortingOrder = snapshot.sortingOrder;
        }

        /// <summary>
        /// GetComponentsInChildren returns the container plus every active descendant at any depth,
        /// leaving out inactive ones, so only objects active at store time are recorded, with their
        /// world positions.
        /// </summary>
        void StoreTransformSnapshots(Transform container, List<TransformSnapshot> snapshots)
        {
            snapshots.Clear();
            Transform[] transforms = container.GetComponentsInChildren<Transform>();
            foreach (var t in transforms) {
                // The container is part of GetComponentsInChildren's result and is never recorded
                // or toggled itself.
                if (t == container) continue;
                snapshots.Add(new TransformSnapshot(t, t.position));
            }
        }

        void LoadTransformSnapshots(Transform container, List<TransformSnapshot> snapshots)
        {
            // Here inactive descendants are included, so every object under the container is
            // either activated and moved to its stored world position or, when absent from the
            // list, deactivated. Example: children A and B with B inactive at store time; on load
            // A is activated and placed, B is switched off.
            Transform[] transforms = container.GetComponentsInChildren<Transform>(true);
            foreach (var t in transforms) {
                if (t == container) continue;
                TransformSnapshot snapshot = GetTransformSnapshotFor(t, snapshots);
                if (snapshot == null) {
                    t.gameObject.SetActive(false);
                } else {
                    t.gameObject.SetActive(true);
                    t.position = snapshot.position;
                }
            }
        }

        /// <summary>
        /// Linear search by reference equality that returns the first match or null; with n objects
        /// and n entries a load makes about n² comparisons.
        /// </summary>
        TransformSnapshot GetTransformSnapshotFor(Transform target, List<TransformSnapshot> snapshots)
        {
            foreach (var s in snapshots) {
                if (s.transform == target) return s;
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// State of one actor, copied to and from a SpriteRenderer and its GameObject.
    /// </summary>
    [Serializable]
    public class ActorSnapshot
    {
        public bool visible;
        public Vector3 position;
        public Vector3 scale;
        public Sprite sprite;
        public int sortingOrder;
    }

    [Serializable]
    public class TransformSnapshot
    {
        /// <summary>
        /// Reference to the scene object itself, so on load the entry only matches that same
        /// instance.
        /// </summary>
        public Transform transform;
        public Vector3 position;

        public TransformSnapshot(Transform transform, Vector3 position)
        {
            this.transform = transform;
            this.position = position;
        }
    }

    /// <summary>
    /// One entry per supported camera filter; any entry that was never stored stays null.
    /// </summary>
    [Serializable]
    public class CameraFiltersSnapshot
    {
        public PhotoFilterSnapshot photoFilter;
        public HSVSnapshot hsvFilter;
        public HueFocusSnapshot hueFocusFilter;
        public GradientRampSnapshot gradientRampFilter;
    }
    [Serializable]
    public class PhotoFilterSnapshot { // Color
        public bool enabled;
        public Color color;
        /// <summary>
        /// Holds the PhotoFilter component's Density.
        /// </summary>
        public float value;
        public PhotoFilterSnapshot(bool enabled, Color color, float value) {
            this.enabled = enabled;
            this.color = color;
            this.value = value;
        }
    }
    [Serializable]
    public class HSVSnapshot {
        public bool enabled;
        /// <summary>
        /// hue, saturation and value mirror the component's MasterHue, MasterSaturation and
        /// MasterValue.
        /// </summary>
        public float hue;
        public float saturation;
        public float value;
        public HSVSnapshot(bool enabled, float hue, float saturation, float value) {
            this.enabled = enabled;
            this.hue = hue;
            this.saturation = saturation;
            this.value = value;
        }
    }
    [Serializable]
    public class HueFocusSnapshot {
        public bool enabled;
        public float hue;
        public float range;
        public float boost;
        /// <summary>
        /// Holds the HueFocus component's Amount.
        /// </summary>
        public float value;
        public HueFocusSnapshot(bool enabled, float hue, float range, float boost, float value) {
            this.enabled = enabled;
            this.hue = hue;
            this.range = range;
            this.boost = boost;
            this.value = value;
        }
    }
    [Serializable]
    public class GradientRampSnapshot {
        public bool enabled;
        /// <summary>
        /// texture and value mirror the GradientRamp component's RampTexture and Amount.
        /// </summary>
        public Texture texture;
        public float value;
        public GradientRampSnapshot(bool enabled, Texture texture, float value) {
            this.enabled = enabled;
            this.texture = texture;
            this.value = value;
        }
    }
}
