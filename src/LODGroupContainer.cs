/*
 * Holds inspector data for a level-of-detail setup: one prefab per level with a height threshold,
 * position offset, rotation and scale, plus the first level's height.
 */
using System;
using UnityEngine;

public class LODGroupContainer : MonoBehaviour
{
    [Serializable]
    public class Level
    {
        public GameObject prefab;

        public float lodHeight = 0.5f;

        public Vector3 offset = Vector3.zero;
        public Vector3 rotation = Vector3.zero;

        public Vector3 scale = Vector3.one;
    }

    public Level[] lodLevels;

    public float firstLodHeight = 0.5f;
}
