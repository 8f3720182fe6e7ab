/*
 * Lets the player inspect one aircraft art model. LoadAircraft instantiates the prefab for an
 * airframe type under a ModelAnchor, and Update turns a left-button drag into rotation and a
 * middle-button drag into a clamped offset. Both are measured from the mouse-down position, not
 * accumulated per frame. Granting control selects the anchor and puts the game camera in
 * model-viewer mode; revoking control or exiting destroys the model. The remaining methods pass
 * speed, height and reset settings to the camera or the anchor.
 */
using CyreNor.ModelViewer;
using UnityEngine;
using UnityEngine.EventSystems;

namespace CyreNor
{
    public class ModelViewerManager : GameplayManager
    {
        [SerializeField] private ModelAnchor _modelAnchor; 
        private GameObject _loadedModel;

        /// <summary>
        /// Serialized, so a list set in the inspector replaces these two defaults.
        /// </summary>
        [SerializeField] private System.Collections.Generic.List<AirframeType> _viewableTypes = new System.Collections.Generic.List<AirframeType>() {
             AirframeType.Spitfire, AirframeType.Me109
        };
        public System.Collections.Generic.List<AirframeType> ViewableTypes
        {
            // Returns the list itself, so callers that modify it change the viewer's own list.
            get { return _viewableTypes; }
        }

        /// <summary>
        /// Converts pixels to degrees: a 100-pixel drag turns the model 20 degrees.
        /// </summary>
        const float ROTATION_DAMPER = .2f;
        private Quaternion _modelRotOnMouseDown;

        private Vector3 _mouseDownPosition = Vector3.zero;

        const float POSITION_DAMPER = .2f;
        /// <summary>
        /// Limits each local axis of the model's offset to the range -25 to 25.
        /// </summary>
        const float MAX_OFFSET = 25.0f;


        private ScrambleCam _scrambleCam => ScrambleEngineManager.ScrambleCam_Game;
        public override void GrantControl()
        {
            base.GrantControl();
            SelectionTargettingController.Instance.SetSelectedObject(_modelAnchor);
            _scrambleCam.SetControlMode(ControlMode.ModelViewer);
            _scrambleCam.SetFixedCamZoomLevel(1);
        }
        public override void RevokeControl()
        {
            UnloadAircraft();
            base.RevokeControl();
        }

        Vector3 _mouseDownPosition2 = Vector3.zero;
        Vector3 _offsetOnMouseDown;
        private void Update()
        {
            // Mouse handling is skipped while a UI element holds selection, so dragging a control
            // does not move the model.
            if(_loadedModel != null &&  EventSystem.current.currentSelectedGameObject == null)
            {
                if (Input.GetMouseButtonDown(0))
                {
                    _mouseDownPosition = Input.mousePosition;
                    _modelRotOnMouseDown = _loadedModel.transform.localRotation;
                }
                else if (Input.GetMouseButton(0))
                {
                    Vector3 mouseMove = Input.mousePosition - _mouseDownPosition;
                    mouseMove = ROTATION_DAMPER * mouseMove;
                    // A horizontal drag yaws around the local up axis, and a vertical drag pitches
                    // around the camera's right vector expressed in the anchor's space. Both
                    // rotations are applied on top of the rotation saved at mouse-down, so a
                    // 50-pixel drag to the right always gives -10 degrees of yaw.
                    _loadedModel.transform.localRotation = Quaternion.Euler(0, -mouseMove.x, 0) * Quaternion.AngleAxis(mouseMove.y, Quaternion.Inverse(_modelAnchor.transform.localRotation)* Camera.main.transform.right) * _modelRotOnMouseDown;
                }
                else if (Input.GetMouseButtonUp(0))
                {
                    //We end here but do nothing
                }

                if (Input.GetMouseButtonDown(2))
                {
                    _mouseDownPosition2 = Input.mousePosition;
                    _offsetOnMouseDown = _loadedModel.transform.localPosition;
                }
                else if (Input.GetMouseButton(2))
                {
                    
                    Vector3 mouseMove = Input.mousePosition - _mouseDownPosition2;
                    // Negated here and again below. A 100-pixel drag to the right gives -20 here,
                    // then +20 along the camera's right, so the model follows the cursor.
                    mouseMove = -POSITION_DAMPER * mouseMove;
                    Vector3 newPosLocal = Quaternion.Inverse(_modelAnchor.transform.localRotation) 
                        * Camera.main.transform.rotation * new Vector3(-mouseMove.x, -mouseMove.y, 0) + _offsetOnMouseDown;
                    // Each axis is clamped on its own: 30 becomes 25 and -40 becomes -25.
                    if(Mathf.Abs(newPosLocal.x) > MAX_OFFSET)
                    {
                        newPosLocal.x = Mathf.Sign(newPosLocal.x) * MAX_OFFSET;
                    }
                    if (Mathf.Abs(newPosLocal.y) > MAX_OFFSET)
                    {
                        newPosLocal.y = Mathf.Sign(newPosLocal.y) * MAX_OFFSET;
                    }
                    if (Mathf.Abs(newPosLocal.z) > MAX_OFFSET)
                    {
                        newPosLocal.z = Mathf.Sign(newPosLocal.z) * MAX_OFFSET;
                    }
                    _loadedModel.transform.localPosition = newPosLocal;
                }
                else if (Input.GetMouseButtonUp(2))
                {
                    //We end here but do nothing
                }
            }
            

        }
        public void LoadAircraft(AirframeType type)
        {
            
            // Clears any previous model so at most one is spawned; if the prefab is null, nothing
            // new is spawned.
            UnloadAircraft();
            GameObject toSpawn = PrefabLibrary.Instance().GetArtPrefab(type);
            if(toSpawn != null)
            {
                _loadedModel = Instantiate(toSpawn, _modelAnchor.transform);
                _loadedModel.transform.localPosition = Vector3.zero;
                _loadedModel.transform.localRotation = Quaternion.identity;
            }
            //Spawn the model selected
        }

        public void UnloadAircraft()
        {
            if(_loadedModel != null)
            {
                Destroy(_loadedModel);
            }
        }
        public void SetCameraAutoRotateSpeed(float speed)
        {
            _scrambleCam.SetFixedCamAutoRotateSpeed(speed);
        }
        public void SetModelAutoRotateSpeed(float speed)
        {
            _modelAnchor.SetRotationSpeed(speed);
        }
        public void SetModelHeight(float heightAboveWater)
        {
            // Sets the world position outright, so x and z become 0: a height of 10 puts the
            // anchor at (0, 10, 0).
            _modelAnchor.transform.position = heightAboveWater * Vector3.up;
        }

        public void ExitModelViewer()
        {
            UnloadAircraft();
            ScrambleEngineManager.ExitAirspaceAndLoadSetUpScreens(false);
        }

        public void ResetModelRotation()
        {
            // The anchor gets a fixed world yaw of 125 degrees, while the model's own drag
            // rotation and offset are cleared.
            _modelAnchor.transform.rotation = Quaternion.Euler( 125f * Vector3.up );
            if (_loadedModel != null)
            {
                _loadedModel.transform.localRotation = Quaternion.identity;
                _loadedModel.transform.localPosition = Vector3.zero;
            }
        }
    }

}
