/*
 * Builds two copies of a set of cloud sprites, one under each of two layer textures, and animates
 * the layers in a loop. In the loop, both layers slide right while one fades out and the other
 * fades in. Init must run before Update, which advances the loop by Time.deltaTime. HideClouds
 * turns off both copies of the clouds tagged with a kingdom id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CloudManager {
    [Serializable]
    public class CloudInfo {
        public CloudData CloudData;
        public UISprite UISprite;
    }

    public UITexture CloudLayer0;
    public UITexture CloudLayer1;
    public UISprite[] CloudPrefabs;
    public List<CloudInfo> Clouds = new List<CloudInfo>();
    public float AnimationDuration = 13;
    public float CloudMovement = 30;
    public float Cloud0FadeDelay = 5;
    public float Cloud1FadeDelay = 2;
    public float ElapsedTime;

    /// <summary>
    /// Each cloud record gets one sprite per layer, so Clouds holds both copies; the prefab sprites
    /// are then deactivated so only the copies show.
    /// </summary>
    public void Init() {
        foreach (CloudData cloudData in GWGameState.Inst.CloudDataMgr.CloudData) {
            CreateCloud(cloudData, CloudLayer0.transform);
            CreateCloud(cloudData, CloudLayer1.transform);
        }

        foreach (UISprite cloudPrefab in CloudPrefabs) {
            cloudPrefab.gameObject.SetActive(false);
        }
    }

    private void CreateCloud(CloudData cloudData, Transform parent) {
        int cloudType = cloudData.CloudType;
        // Only types 0 to 2 are built, since the type indexes CloudPrefabs; any other type gets no
        // sprite and no Clouds entry.
        if (cloudType >= 0 && cloudType < 3) {
            GameObject obj = UnityEngine.Object.Instantiate(CloudPrefabs[cloudType].gameObject) as GameObject;
            UISprite cloud = obj.GetComponent<UISprite>();
            obj.transform.parent = parent;
            obj.transform.position = Vector3.zero;
            // YPos is negated, so a larger data value places the cloud lower.
            obj.transform.localPosition = new Vector3(cloudData.XPos, -cloudData.YPos, 0);
            obj.transform.localScale = new Vector3(cloudData.Scale, cloudData.Scale, cloudData.Scale);
            cloud.depth = -2;
            Clouds.Add(
                new CloudInfo() {
                    CloudData = cloudData,
                    UISprite = cloud
                }
            );
        }
    }

    /// <summary>
    /// Hides all clouds that belong to the kingdome with that kingdomid
    /// </summary>
    /// <param name="kingdomId"></param>
    public void HideClouds(int kingdomId) {
        List<CloudInfo> cloudList = Clouds.FindAll(e => e.CloudData.KingdomId == kingdomId);
        foreach (CloudInfo cloudData in cloudList) {
            cloudData.UISprite.gameObject.SetActive(false);
        }
    }

    public void Update() {
        ElapsedTime += Time.deltaTime;
        // Subtracting keeps the overshoot instead of dropping it, e.g. 13.02 becomes 0.02.
        if (ElapsedTime > AnimationDuration) {
            ElapsedTime -= AnimationDuration;
        }

        // With the defaults, layer 0 slides from x -15 to 15 and stays opaque for 5 s, then fades
        // to 0 at 13 s; at 9 s, x ≈ 5.8 and alpha = 1 - 4/8 = 0.5.
        float cloud0XPos = -15 + ((ElapsedTime / AnimationDuration) * CloudMovement);
        float cloud0Alpha = (ElapsedTime <= Cloud0FadeDelay) ? 1
            : 1 - ((ElapsedTime - Cloud0FadeDelay) / (AnimationDuration - Cloud0FadeDelay));

        CloudLayer0.transform.localPosition = new Vector3(cloud0XPos, 0);
        CloudLayer0.color = new Color(1, 1, 1, cloud0Alpha);

        // Layer 1 trails by 30 units, from -45 to -15, and fades in from 0 after 2 s to 1 at the
        // loop end, arriving fully visible where layer 0 restarts.
        float cloud1XPos = -45 + ((ElapsedTime / AnimationDuration) * CloudMovement);
        float cloud1Alpha = (ElapsedTime <= Cloud1FadeDelay) ? 0
            : (ElapsedTime - Cloud1FadeDelay) / (AnimationDuration - Cloud1FadeDelay);

        CloudLayer1.transform.localPosition = new Vector3(cloud1XPos, 0);
        CloudLayer1.color = new Color(1, 1, 1, cloud1Alpha);
    }
}
