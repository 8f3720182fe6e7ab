/*
 * Stateless helpers used across the game: index wrapping, array and list access, angle math that
 * turns rotations and positions into azimuth, elevation, roll and range, angle wrapping,
 * conversion of Unity vectors to FMOD 3D attributes, alpha scaling and rich-text color tags, and
 * UI hookups for EventTrigger and failed button input. Most are extension methods on Unity types
 * and hold no state of their own; OnInputFailed forwards to a PersistentSingleton instance.
 * AzElRangeToTgt_BodyRelative builds on AzElRangeToTgt, and GetAzElRoll and the FMOD helpers build
 * on the axis and vector helpers below them.
 */
using System.Collections.Generic;
using UnityEngine;
using FMOD;
using System.Runtime.CompilerServices;
using UnityEngine.EventSystems;

namespace CyreNor
{
	public static class ExtensionMethods
	{
        /// <summary>
        /// Wraps by only one step: any index below 0 becomes count - 1 and any index above count -
        /// 1 becomes 0. With count 4, -1 and -3 both give 3, and 4 and 10 both give 0.
        /// </summary>
        public static int WrapLoopIndex(this int target, int count) {
            int max = count - 1;
            int result = target;
            if( target < 0 ) { result = max; } else if( target > max ) { result = 0; }
            return result;

        }

	    /// <summary>
	    /// Returns default(T) for an empty array instead of throwing, so a null or zero result can
	    /// mean either an empty array or a stored default.
	    /// </summary>
	    public static T LastElement<T>(this T[] target){
	        int count = target.Length;
	        if( count == 0 ){
	            return default(T);
	        }
            return target[count-1];
	    }

	    /// <summary>
	    /// Not an extension method, so it is called as ExtensionMethods.DestroyListObjects(list); a
	    /// null list is ignored.
	    /// </summary>
	    public static void DestroyListObjects(List<MonoBehaviour> targetList){

	        if (targetList != null){
	            //Actively seeking out and destroying all objects in this list
	            for (int i = targetList.Count - 1; i > -1; i--){
	                // Walks from the end so removals never shift an index still to be visited;
	                // DestroyImmediate removes each GameObject within this call rather than at the
	                // end of the frame.
	                Object.DestroyImmediate(targetList[i].gameObject);
	            }
	            // Clears the list afterwards so it holds no references to the destroyed objects.
	            targetList.Clear();
	        }
	    }

	    /// <summary>
	    /// True only for the centre, left and right engine parts; every other DamagePartType gives
	    /// false.
	    /// </summary>
	    public static bool IsEngine(this DamagePartType partToEvaluate){
	        bool isCenterEngine = (partToEvaluate == DamagePartType.Engine_Center);
	        bool isLeftEngine = (partToEvaluate == DamagePartType.Engine_Left);
	        bool isRightEngine = (partToEvaluate == DamagePartType.Engine_Right);

	        return (isCenterEngine || isLeftEngine || isRightEngine);

	    }
        /// <summary>
        /// Quaternion extension method that return a vector such that x is azimuth, y is elevation, z is roll,
        /// in degrees.
        /// </summary>
        public static Vector3 GetAzElRoll(this Quaternion quatToProcess){
            // Results are in degrees, with azimuth and roll in -180..180 as returned by
            // SignedAngle and elevation in -90..90 from Asin.
            Vector3 returnVector3 = new Vector3();
            Vector3 forwardVector = quatToProcess.Forward();
            Vector3 forwardVector_xz = new Vector3(forwardVector.x, 0, forwardVector.z);
            Vector3 rightVector = quatToProcess.Right();

            // Horizontal vector perpendicular to forward; for an unrotated quaternion Cross(up,
            // forward) is (1,0,0), equal to the right vector, so roll comes out 0.
            Vector3 left = Vector3.Cross(Vector3.up, forwardVector);

            //since we are probably just going to do the whole vector that's fine
            float azimuth = Vector3.SignedAngle(Vector3.forward, forwardVector_xz , Vector3.up);
            // Forward is a rotated unit vector, so its y is the sine of the pitch angle; pointing
            // 30 degrees up gives y = 0.5 and elevation 30.
            float elevation = Mathf.Asin(forwardVector.y) * Mathf.Rad2Deg;
            // Measured about -forward, so the sign of roll depends on that axis direction;
            // reversing it flips the sign of every roll value.
            float roll = Vector3.SignedAngle(left, rightVector, -forwardVector);

            returnVector3.x = azimuth;
            returnVector3.y = elevation;
            returnVector3.z = roll;

            return returnVector3;
        }

        /// <summary>
        /// Azimuth is taken around world up from world forward to the horizontal part of the
        /// offset; host at origin and target at (10,0,10) gives (45, 0, about 14.14). Coincident
        /// points give (0, 0, 0) since the normalized zero vector has y 0.
        /// </summary>
        public static Vector3 AzElRangeToTgt(this Vector3 hostPosition, Vector3 targetPosition){
            Vector3 deltaVector = targetPosition - hostPosition;
            Vector3 deltaVector_xz = new Vector3(deltaVector.x, 0, deltaVector.z);

            float azimuth = Vector3.SignedAngle(Vector3.forward, deltaVector_xz , Vector3.up);
            // Normalizing first keeps the Asin argument within -1..1 for any distance.
            float elevation = Mathf.Asin(( deltaVector.normalized.y )) * Mathf.Rad2Deg;
            float distance = deltaVector.magnitude;

            return new Vector3( azimuth, elevation, distance );

        }

        /// <summary>
        /// Azimuth and elevation here are relative to the transform's own forward and up rather
        /// than the world axes.
        /// </summary>
        public static Vector3 AzElRangeToTgt_BodyRelative(this Transform transform, Vector3 targetPosition ) {
            // InverseTransformPoint also undoes the transform's scale, so the returned range is in
            // local units; a parent scaled by 2 halves the distance.
            Vector3 deltaLocalPosition = transform.InverseTransformPoint( targetPosition );
            //NOTE: we just pretend out transform is at 0 so we can use the other method w/o overriding or specializing it here

            //NOTE: Suspicious here that since azimuth is a relative function, if we just work with relative positions,
            //we get results don't match reality for the unworn/unrotated position.
            return Vector3.zero.AzElRangeToTgt( deltaLocalPosition );
        }

        /// <summary>
        /// Each axis helper rotates the matching unit vector by the quaternion, giving that axis in
        /// world space.
        /// </summary>
        public static Vector3 Right(this Quaternion rotation)
        {
            return rotation * Vector3.right;
        }

        public static Vector3 Forward(this Quaternion rotation)
        {
            return rotation * Vector3.forward;
        }

        public static Vector3 Up(this Quaternion rotation)
        {
            return rotation * Vector3.up;
        }

        public static Vector3 Backward(this Quaternion rotation)
        {
            return rotation * Vector3.back;
        }

        /// <summary>
        /// Multiplies alpha by ratio and clamps to 0..1, so a ratio of 2 on alpha 0.8 gives 1, not
        /// 1.6; RGB stays unchanged.
        /// </summary>
        public static Color LerpOpacity( this Color color, float ratio) {

            // Clamping also keeps a negative ratio from producing negative alpha.
            float clampedAlpha = Mathf.Clamp(color.a * ratio, 0f, 1f);
            return new Color( color.r, color.g, color.b, clampedAlpha );

        }

        /// <summary>
        /// Returns -1 for an empty list, which callers must treat as no valid index.
        /// </summary>
        public static int LastIndex<T> (this List<T> list){
            return list.Count - 1;
        }

        /// <summary>
        /// Copies the three components one to one; no axis swap or handedness change is applied.
        /// </summary>
        public static FMOD.VECTOR UnityVectorToFmodVector(this Vector3 unityVector){

            FMOD.VECTOR fmodVector = new FMOD.VECTOR
            {
                x = unityVector.x,
                y = unityVector.y,
                z = unityVector.z,
            };

            return fmodVector;

        }

        /// <summary>
        /// Packs position, velocity, forward and up into one FMOD ATTRIBUTES_3D, converting each
        /// with UnityVectorToFmodVector.
        /// </summary>
        public static FMOD.ATTRIBUTES_3D CreateFmodAttributes_3D(this Vector3 position, Vector3 velocity, Vector3 forward, Vector3 up){

            FMOD.VECTOR positionVector = UnityVectorToFmodVector(position);
            FMOD.VECTOR velocityVector = UnityVectorToFmodVector(velocity);
            FMOD.VECTOR forwardVector = UnityVectorToFmodVector(forward);
            FMOD.VECTOR upVector = UnityVectorToFmodVector(up);

            return new FMOD.ATTRIBUTES_3D
            {
                position = positionVector,
                velocity = velocityVector,
                forward  = forwardVector,
                up = upVector

            };

        }

        /// <summary>
        /// Formats each component with one decimal using the current culture, so (1.26, 0, -3)
        /// gives "1.3, 0.0, -3.0" under an invariant-style culture.
        /// </summary>
        public static string VectorDebugString(Vector3 vector) {
            //I really don't like that Debug needs its own method.
            return vector.x.ToString("0.0") + ", " + vector.y.ToString("0.0") + ", " + vector.z.ToString("0.0");
        }

        /// <summary>
        /// Safe wraps an angle between -180 and 180.
        /// </summary>
        public static float Wrap180(this float angleToWrap){

            // C# remainder keeps the sign of the dividend, so -190 gives -190 and 350 gives 350
            // before the corrections below.
            float wrapper = (angleToWrap % 360f);
            float wrapResult = wrapper;

            // Traced: -190 becomes 170 and 350 becomes -10; values already within -180..180,
            // including both ends, pass unchanged.
            if( wrapper < -180 ){
                 wrapResult += 360;
            }
            else if( wrapper > 180){
                wrapResult -= 360;
            }

            // Only a non-finite or otherwise out-of-range result reaches this log; the value is
            // still returned.
            if(Mathf.Abs(wrapResult) > 180) {
                Debug.LogError( "Unwrapped Angle: " + angleToWrap.ToString() + "\nWrapped Angle: " + wrapResult.ToString() );
            }

            return wrapResult;
        }

        /// <summary>
        /// Safe wraps an angle between 0 and 360.
        /// </summary>
        public static float Wrap360(this float angleToWrap) {

            // Values within 0..360, including exactly 360, are returned unchanged.
            float wrapResult = angleToWrap;

            // Traced: 720 gives 720 - 360 * 2 = 0, and -30 gives -30 + 360 * (1 + 0) = 330.
            if( angleToWrap > 360 ) {
                // wrap pos
                wrapResult = angleToWrap - 360f * Mathf.Floor( (angleToWrap) / 360f );
            } else if( angleToWrap < 0 ) {
                // wrap neg
                wrapResult = angleToWrap + 360f * ( 1f + Mathf.Floor( Mathf.Abs( angleToWrap / 360f ) ) );
            }

            // The result can be 360 as well as 0, so the upper end is inclusive.
            return wrapResult;
        }

        /// <summary>
        /// Each call appends a new Entry, so registering the same event type twice makes both
        /// listeners fire.
        /// </summary>
        public static void AddListener( this EventTrigger trigger, EventTriggerType eventType, System.Action<PointerEventData> listener ) {
            var callback = new EventTrigger.Entry();
            callback.eventID = eventType;
            // The cast throws InvalidCastException if the trigger raises data that is not
            // PointerEventData.
            callback.callback.AddListener( ( data ) => { listener.Invoke( (PointerEventData) data ); } );
            trigger.triggers.Add( callback );
        }

        /// <summary>
        /// Handles input failed feedback for buttons that can't process the input
        /// </summary>
        public static void OnInputFailed( this UnityEngine.UI.Button button ) {
            // Needs the MenuButtonInputFeedback singleton to supply the actual feedback.
            PersistentSingleton<MenuButtonInputFeedback>.Instance.OnButtonInputFailed( button );
        }

        /// <summary>
        /// Unlike LerpOpacity there is no clamp, so alpha 0.8 scaled by 2 gives 1.6.
        /// </summary>
        public static Color ScaleAlpha( this Color colorToFade, float alphaScalar ) {
            float newAlpha = colorToFade.a * alphaScalar;
            // Color is a struct, so this changes only the local copy that is returned, not the
            // caller's value.
            colorToFade.a = newAlpha;
            return colorToFade;
        }

        /// <summary>
        /// Returns null when the transform is not a RectTransform, since the as operator does not
        /// throw.
        /// </summary>
        public static RectTransform AsRT(this Transform transform) {
            return transform as RectTransform;
        }

        /// <summary>
        /// Color.red with text "A" gives "&lt;color=#ff0000ff&gt;A&lt;/color&gt;"; alpha is always
        /// included as the last hex pair.
        /// </summary>
        public static string WrapInColorHTMLTag( this string textString, Color color ) {
            string prefix = "<color=#";
            string htmlColorString = ColorUtility.ToHtmlStringRGBA( color );
            // Lowercases the RGBA hex string before it is placed in the tag.
            htmlColorString = htmlColorString.ToLower();
            string suffix = ">";
            string totalString = prefix + htmlColorString + suffix + textString + "</color>";
            return totalString;
        }
	}



}
