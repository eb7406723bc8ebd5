/*
 * Reply shape whose data holds a training session plus two part extension data objects, one in the
 * old field and one in the new.
 */
using System;
using UnityEngine;
using UnityEngine.Networking;

[Serializable]
public class InitiateTrainingResponse
{
    public string resultCode;
    public string resultMessage;
    public InitiateTrainingResponseData data;
}

[Serializable]
public class InitiateTrainingResponseData
{
    public TrainingSessionObj trainingSession;
	public AxiePartExtDataObj oldAxiePartExtData;
    public AxiePartExtDataObj newAxiePartExtData;
}
