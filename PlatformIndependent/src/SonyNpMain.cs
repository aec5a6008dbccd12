/*
 * Declares an empty MonoBehaviour with no fields, methods or behaviour.
 */
using UnityEngine;
using UnityEngine.Networking;
using Newtonsoft.Json;

public class SonyNpMain : MonoBehaviour {

}
