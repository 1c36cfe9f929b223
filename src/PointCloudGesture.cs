/*
 * Holds a discrete gesture's raw and normalized points, each list starting with capacity 64, plus
 * its matched template, distance and score.
 */
using System.Collections.Generic;
using UnityEngine;

public class PointCloudGesture : DiscreteGesture {
    public List<PointCloudRegognizer.Point> RawPoints = new List<PointCloudRegognizer.Point>(0x40);
    public PointCloudGestureTemplate RecognizedTemplate;
    public float MatchDistance;
    public float MatchScore;
    public List<PointCloudRegognizer.Point> NormalizedPoints = new List<PointCloudRegognizer.Point>(0x40);
}
