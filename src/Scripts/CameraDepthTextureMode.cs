/*
 * Copies the serialized depth texture mode onto this GameObject's Camera on load and whenever the
 * value is edited in the inspector.
 */
using UnityEngine;
 
public class CameraDepthTextureMode : MonoBehaviour {
 
    [SerializeField]
    private DepthTextureMode depthTextureMode;
 
    private void OnValidate() {
        SetCameraDepthTextureMode();
    }
 
    private void Awake() {
        SetCameraDepthTextureMode();
    }
 
    private void SetCameraDepthTextureMode() {
        GetComponent<Camera>().depthTextureMode = depthTextureMode;
    }
}
