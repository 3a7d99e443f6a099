/*
 * Builds and keeps in place the support column under one coaster spline point: a scaled post
 * shaft, a base, a corner piece and, for inverted coasters, a horizontal beam. Static state holds
 * the prefab names and loaded prefabs for the coaster type chosen by PreloadPostsForType, whose
 * load callbacks clear the isLoading flags. Each constructor copies those shared prefabs, resets
 * type to None and calls UpdateTypeOfPost. That call picks Left, Center or Right from the track's
 * bank angle and lays the parts out through UpdateHeight then UpdatePosition. Dispose destroys the
 * copies.
 */
using Dreamteck.Splines;
using Evrivik.RCTM;
using Evrivik.RCTM.Database;
using Evrivik.RCTM.Debugging;
using Evrivik.RCTM.GeneratedEnums;
using System;
using UnityEngine;

/// <summary>
/// Each instance owns its own instantiated GameObjects, while the prefabs they are copied from are
/// static and shared by every post.
/// </summary>
public class Post : IDisposable
{
    /// <summary>
    /// None is never picked by UpdateTypeOfPost; the constructor sets it so the first type check
    /// always counts as a change and lays the parts out.
    /// </summary>
    public enum PostType { Left, Center, Right, None };
    
    /// <summary>
    /// Bank angle thresholds in degrees: beyond plus or minus 45 a side post is used, otherwise a
    /// center post; inverted coasters switch at 20.
    /// </summary>
    public const float AngleToChangePost = 45f;
    public const float AngleToChangeInvertedPost = 20f;
    /// <summary>
    /// The corner and its post are pushed sideways by the corner's width times this factor, e.g. a
    /// width of 0.4 gives an offset of 0.6 units.
    /// </summary>
    protected const float CornerPositionMultiplier = 1.5f;

    private static string postPrefabName;
    private static string postBasePrefabName;
    private static string postCornerPrefabName;
    private static string postHorizontalPrefabName;

    /// <summary>
    /// Set in SetPostPrefabsByCoasterType from the coaster database maximum height times 10.
    /// </summary>
    public static float maxHeightAllowed;
    private static CoasterTypeEnum currentCoasterType;
    /// <summary>
    /// Each flag is raised in PreloadPostsForType before its load starts and cleared by its
    /// callback whether or not the prefab was found.
    /// </summary>
    private static bool isLoadingPost = false;
    private static bool isLoadingPostBase = false;
    private static bool isLoadingPostCorner = false;
    private static bool isLoadingPostHorizontal = false;
    /// <summary>
    /// Shared prefab templates; the constructor instantiates from these and skips, with a logged
    /// error, any that are still null.
    /// </summary>
    protected static GameObject postPrefab;
    protected static GameObject postBasePrefab;
    protected static GameObject cornerPrefab;
    protected static GameObject horizontalPrefab;
    /// <summary>
    /// Part of the preload cache key, and the entity whose current colors are applied to every
    /// instantiated part.
    /// </summary>
    protected static ParkEntity currentCoasterEntity = null;

    /// <summary>
    /// Ground position of the column: y is kept at zero, while height keeps the track point's
    /// original y.
    /// </summary>
    public Vector3 position;
    public float height;
    public PostType type;
    public int pointIndex;

    protected GameObject localPost;
    protected GameObject localBase;
    protected GameObject localCorner;
    protected GameObject localHorizontal;
    /// <summary>
    /// World height of the unscaled post prefab's renderer bounds, used to turn a target height
    /// into a y scale.
    /// </summary>
    protected float postHeight;
    protected float localCornerHeight;
    protected float localCornerWidth;

    /// <summary>
    /// Whether the post is shown; corner visibility in the layout methods follows this value.
    /// </summary>
    protected bool active;
    private CoasterTypeEnum coasterType;
    private SplineComputer splineComp;


    public static readonly string PostPrefabMetallic = "prefab_CoasterSupport_Metal01_Post";
    public static readonly string PostBasePrefabMetallic = "prefab_CoasterSupport_Metal01_Base";
    public static readonly string PostCornerPrefabMetallic = "prefab_CoasterSupport_Metal01_Corner";

    public static readonly string PostPrefabWinged = "prefab_CoasterSupport_Wingedl01_Post";
    public static readonly string PostBasePrefabWinged = "prefab_CoasterSupport_Wingedl01_Base";
    public static readonly string PostCornerPrefabWinged = "prefab_CoasterSupport_Winged01_Corner";

    public static readonly string PostPrefabInverted = "Prefab_CoasterSupport_Inverted01_Post";
    public static readonly string PostBasePrefabInverted = "Prefab_CoasterSupport_Inverted01_Base";
    public static readonly string PostCornerPrefabInverted = "Prefab_CoasterSupport_Inverted01_Corner";
    public static readonly string PostHorizontalPrefabInverted = "Prefab_CoasterSupport_Inverted01_HorizontalPost";

    public static readonly string PostPrefabWooden = "prefab_CoasterSupport_Wooden01_Post";
    public static readonly string PostBasePrefabWooden = "prefab_CoasterSupport_Wooden01_Base";
    public static readonly string PostCornerPrefabWooden = "prefab_CoasterSupport_Wooden01_Corner";

    public static readonly string PostPrefabHyper = "prefab_CoasterSupport_Hyper01_Post";
    public static readonly string PostBasePrefabHyper = "prefab_CoasterSupport_Hyper01_Base";
    public static readonly string PostCornerPrefabHyper = "prefab_CoasterSupport_Hyper01_Corner";

    public static readonly string PostPrefabDive = "prefab_CoasterSupport_Dive01_Post";
    public static readonly string PostBasePrefabDive = "prefab_CoasterSupport_Dive01_Base";
    public static readonly string PostCornerPrefabDive = "prefab_CoasterSupport_Dive01_Corner";

    public static readonly string PostPrefabAccelerator = "prefab_CoasterSupport_Accelerator01_Post";
    public static readonly string PostBasePrefabAccelerator = "prefab_CoasterSupport_Accelerator01_Base";
    public static readonly string PostCornerPrefabAccelerator = "prefab_CoasterSupport_Accelerator01_Corner";

    public static readonly string PostPrefabSteel = "prefab_CoasterSupport_Steel01_Post";
    public static readonly string PostBasePrefabSteel = "prefab_CoasterSupport_Steel01_Base";
    public static readonly string PostCornerPrefabSteel = "prefab_CoasterSupport_Steel01_Corner";

    /// <summary>
    /// The horizontal flag is only raised for inverted coasters, so other types are loaded once
    /// post, base and corner are in.
    /// </summary>
    public static bool isLoading
    {
        get
        {
            return isLoadingPost || isLoadingPostBase || isLoadingPostCorner || isLoadingPostHorizontal;
        }
    }

    /// <summary>
    /// Returns at once when the same type and entity are already cached. Each part is first looked
    /// up under Resources with the coaster folder prefix; if that returns null, ResourceLoader is
    /// asked for it with a callback, and otherwise the callback is invoked directly so its flag
    /// clears immediately.
    /// </summary>
    public static void PreloadPostsForType(ParkEntity coasterEntity, CoasterTypeEnum coasterType)
    {
        if (currentCoasterType == coasterType && coasterEntity == currentCoasterEntity)
        {
            return;
        }

        // SetPostPrefabsByCoasterType must run before any load below, since it fills in the prefab
        // names they use.
        currentCoasterType = coasterType;
        SetPostPrefabsByCoasterType(coasterType);
        currentCoasterEntity = coasterEntity;

        isLoadingPost = true;
        isLoadingPostBase = true;
        isLoadingPostCorner = true;
        isLoadingPostHorizontal = currentCoasterType == CoasterTypeEnum.Inverted;

        GameObject postGo = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + postPrefabName);
        if (postGo == null)
        {
            ResourceLoader.GetPrefabFromAsset(postPrefabName, null, OnPostPrefabLoaded);
        }
        else
        {
            OnPostPrefabLoaded(null, postGo);
        }

        if (currentCoasterType == CoasterTypeEnum.Inverted)
        {
            GameObject horiGo = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + postHorizontalPrefabName);
            if (horiGo == null)
            {
                ResourceLoader.GetPrefabFromAsset(postHorizontalPrefabName, null, OnPostHorizontalPrefabLoaded);
            }
            else
            {
                OnPostHorizontalPrefabLoaded(null, horiGo);
            }
        }
        else
        {
            // Non-inverted coasters have no horizontal beam, so a beam left over from an earlier
            // inverted type is dropped here.
            horizontalPrefab = null;
        }

        GameObject postBaseGo = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + postBasePrefabName);
        if (postBaseGo == null)
        {
            ResourceLoader.GetPrefabFromAsset(postBasePrefabName, null, OnPostBasePrefabLoaded);
        }
        else
        {
            OnPostBasePrefabLoaded(null, postBaseGo);
        }

        GameObject postCornerGo = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + postCornerPrefabName);
        if (postCornerGo == null)
        {
            ResourceLoader.GetPrefabFromAsset(postCornerPrefabName, null, OnPostCornerPrefabLoaded);
        }
        else
        {
            OnPostCornerPrefabLoaded(null, postCornerGo);
        }
    }

    /// <summary>
    /// Clears the cache key and prefab references so the next PreloadPostsForType loads again;
    /// posts already built keep their instances.
    /// </summary>
    public static void UnloadPosts()
    {
        currentCoasterType = CoasterTypeEnum.None;
        currentCoasterEntity = null;
        postPrefab = null;
        postBasePrefab = null;
        cornerPrefab = null;
        horizontalPrefab = null;
    }

    /// <summary>
    /// On a null result the previous prefab is kept and an error logged; the flag is still cleared
    /// so isLoading cannot stay stuck at true.
    /// </summary>
    private static void OnPostPrefabLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            postPrefab = prefab;
        }
        else
        {
            DebugTools.LogError("Error loading coaster post prefab!");
        }
        isLoadingPost = false;
    }

    private static void OnPostHorizontalPrefabLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            horizontalPrefab = prefab;
        }
        else
        {
            DebugTools.LogError("Error loading coaster post prefab!");
        }
        isLoadingPostHorizontal = false;
    }

    private static void OnPostBasePrefabLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            postBasePrefab = prefab;
        }
        else
        {
            DebugTools.LogError("Error loading coaster post base prefab!");
        }
        isLoadingPostBase = false;
    }

    private static void OnPostCornerPrefabLoaded(object callbackParameter, GameObject prefab)
    {
        if (prefab != null)
        {
            cornerPrefab = prefab;
        }
        else
        {
            DebugTools.LogError("Error loading coaster post corner prefab!");
        }
        isLoadingPostCorner = false;
    }

    /// <summary>
    /// Scales the post and moves the corner to the given height. Does nothing until both post and
    /// corner exist.
    /// </summary>
    public void UpdateHeight(float height, CoasterTypeEnum coasterType)
    {
        if (localPost == null || localCorner == null)
        {
            return;
        }

        // The corner's height is subtracted only for a visible corner on a non-inverted coaster.
        // Example: height 12, corner height 2, post prefab height 2 gives y scale (12-2)/2 = 5 and
        // corner y 10; on an inverted coaster the scale is 6 and the corner y is 12.
        float cornerHeight = coasterType == CoasterTypeEnum.Inverted
            ? 0
            : localCorner.activeInHierarchy ? localCornerHeight : 0;
        this.height = height;
        float heightToApply = (height - cornerHeight) / postHeight;

        localPost.transform.localScale = new Vector3(1, heightToApply, 1);
      
        Vector3 adjustedCornerHeight = localCorner.transform.position;
        adjustedCornerHeight.y = height - cornerHeight;
        localCorner.transform.position = adjustedCornerHeight;

        // The inverted beam shares the corner's position, including its new height.
        if (localHorizontal != null)
        {
            localHorizontal.transform.position = adjustedCornerHeight;
        }
    }

    /// <summary>
    /// Chooses the post type from the signed bank angle and rebuilds the parts only when the type
    /// changes. Uses the static coaster type, not the one passed to the constructor.
    /// </summary>
    public void UpdateTypeOfPost(float angle, Vector3 forward, SplinePoint point)
    {
        PostType newType;
        float checkAngle = currentCoasterType != CoasterTypeEnum.Inverted
            ? AngleToChangePost
            : AngleToChangeInvertedPost;
        // For inverted coasters the sign is flipped, so e.g. an angle of 25 becomes -25, which is
        // below -20 and picks Left.
        angle = currentCoasterType != CoasterTypeEnum.Inverted ? angle : -angle; // invert!
        if (angle < -checkAngle)
        {
            newType = PostType.Left;
        }
        else if (angle > checkAngle)
        {
            newType = PostType.Right;
        }
        else
        {
            newType = PostType.Center;
        }
        if (newType != type)
        {
            if (currentCoasterType == CoasterTypeEnum.Inverted)
            {
                // For inverted coasters a post that is Center or Left may only switch to Right,
                // while None or Right may switch to any type; Center to Left and Left to Center
                // are ignored.
                if (type == PostType.None || type == PostType.Right || (type == PostType.Center && newType != PostType.Left) || (type == PostType.Left && newType != PostType.Center))
                {
                    type = newType;
                    UpdateInvertedPostObjects(forward, point);
                }
            }
            else
            {
                type = newType;
                UpdatePostObjects(forward, point);
            }
        }
    }

    /// <summary>
    /// Orients the corner for the current type, then redoes height and position so the corner's
    /// height and sideways offset follow its new visibility.
    /// </summary>
    protected void UpdatePostObjects(Vector3 forward, SplinePoint point)
    {
        switch (type)
        {
            case PostType.Center:
                // A center post has no corner, which also removes the height subtraction and the
                // sideways offset in the calls below.
                localCorner.SetActive(false);
                break;
            case PostType.Left:
                localCorner.SetActive(active);
                forward.y = 0;
                // Turns the corner around world up so its local right axis lines up with the
                // flattened track direction; Right adds 180 degrees so it faces the other side.
                float angleL = Vector3.SignedAngle(localCorner.transform.right, forward, Vector3.up);
                localCorner.transform.Rotate(Vector3.up, angleL);
                break;
            case PostType.Right:
                localCorner.SetActive(active);
                forward.y = 0;
                float angleR = Vector3.SignedAngle(localCorner.transform.right, forward, Vector3.up);
                localCorner.transform.Rotate(Vector3.up, angleR + 180);
                break;
        }

        UpdateHeight(height, CoasterTypeEnum.None);
        UpdatePosition(position, CoasterTypeEnum.None, point, forward);
    }
	
	/// <summary>
	/// Re-lays the parts for the stored point index with a freshly computed tangent, keeping the
	/// current type. Uses the coaster type given to the constructor.
	/// </summary>
	public void AdjustPost()
	{
        SplinePoint point = splineComp.GetPoint(pointIndex);
		Vector3 forward = CoasterTools.ComputeTangentVectorInPosition(splineComp, point.position);

        if (coasterType == CoasterTypeEnum.Inverted)
        {
            UpdateInvertedPostObjects(forward, point);
        }
        else
        {
            UpdatePostObjects(forward, point);
        }
    }

    /// <summary>
    /// Inverted layout: post, base, corner and beam all face the flattened track direction,
    /// reversed unless the type is Right.
    /// </summary>
    protected void UpdateInvertedPostObjects(Vector3 forward, SplinePoint point)
    {
        if (type != PostType.Right)
        {
            forward = -forward; //because right is default!
        }
        
        // On inverted coasters the corner is shown for every type, as long as the post is active.
        localCorner.SetActive(active);
        forward.y = 0;
        position.y = 0;

        localCorner.transform.forward = forward;
        localPost.transform.forward = forward;
        localBase.transform.forward = forward;
        if (localHorizontal != null)
        {
            localHorizontal.transform.forward = forward;
        }

        UpdateHeight(height, CoasterTypeEnum.Inverted);
        UpdatePosition(position, CoasterTypeEnum.Inverted, point, forward);
    }

    /// <summary>
    /// Puts post and base at the ground under the given x and z, and moves the corner there while
    /// keeping the y set by UpdateHeight.
    /// </summary>
    public void UpdatePosition(Vector3 position, CoasterTypeEnum coasterType, SplinePoint point, Vector3 forward)
    {
        // Taken from the corner's facing before anything moves; a hidden corner means no offset.
        Vector3 forwardOffset = !localCorner.activeInHierarchy
            ? Vector3.zero
            : localCorner.transform.forward * localCornerWidth * CornerPositionMultiplier;

        this.position = position;
        this.position.y = 0;
        localPost.transform.position = this.position;
        localBase.transform.position = this.position;

        Vector3 adjustedPos = localCorner.transform.position;
        adjustedPos.x = position.x;
        adjustedPos.z = position.z;
        localCorner.transform.position = adjustedPos;

        // With a horizontal beam the beam takes the corner's spot and no sideways offset is
        // applied; otherwise corner, post and base all shift together by the offset.
        if (localHorizontal != null)
        {
            localHorizontal.transform.position = adjustedPos;
        }
        else
        {
            localCorner.transform.position += forwardOffset;
            localPost.transform.position += forwardOffset;
            localBase.transform.position += forwardOffset;
        }
    }

    /// <summary>
    /// Sets both receiving and casting of shadows on the first MeshRenderer found under each
    /// existing part.
    /// </summary>
    public void ShadowsEnabled(bool enabled)
    {
        if (localPost != null)
        {
            localPost.GetComponentInChildren<MeshRenderer>().receiveShadows = enabled;
            localPost.GetComponentInChildren<MeshRenderer>().shadowCastingMode = !enabled ?
            UnityEngine.Rendering.ShadowCastingMode.Off :
            UnityEngine.Rendering.ShadowCastingMode.On;

            ResourceLoader.UnloadAssetBundle(postPrefabName);
        }

        if (localBase != null)
        {
            localBase.GetComponentInChildren<MeshRenderer>().receiveShadows = enabled;
            localBase.GetComponentInChildren<MeshRenderer>().shadowCastingMode = !enabled ?
            UnityEngine.Rendering.ShadowCastingMode.Off :
            UnityEngine.Rendering.ShadowCastingMode.On;

            ResourceLoader.UnloadAssetBundle(postBasePrefabName);
        }

        if (localCorner != null)
        {
            localCorner.GetComponentInChildren<MeshRenderer>().receiveShadows = enabled;
            localCorner.GetComponentInChildren<MeshRenderer>().shadowCastingMode = !enabled ?
            UnityEngine.Rendering.ShadowCastingMode.Off :
            UnityEngine.Rendering.ShadowCastingMode.On;

            ResourceLoader.UnloadAssetBundle(postCornerPrefabName);
        }

        if (localHorizontal != null)
        {
            localHorizontal.GetComponentInChildren<MeshRenderer>().receiveShadows = enabled;
            localHorizontal.GetComponentInChildren<MeshRenderer>().shadowCastingMode = !enabled ?
            UnityEngine.Rendering.ShadowCastingMode.Off :
            UnityEngine.Rendering.ShadowCastingMode.On;

            ResourceLoader.UnloadAssetBundle(postHorizontalPrefabName);
        }
    }

    public void Dispose()
    {
        GameObject.Destroy(localBase);
        GameObject.Destroy(localPost);
        GameObject.Destroy(localCorner);
        GameObject.Destroy(localHorizontal);
    }

    public GameObject PostObject
    {
        get
        {
            return localPost;
        }
    }

    public GameObject BaseObject
    {
        get
        {
            return localBase;
        }
    }

    public GameObject CornerObject
    {
        get
        {
            return localCorner;
        }
    }

    public GameObject HorizontalObject
    {
        get
        {
            return localHorizontal;
        }
    }

    /// <summary>
    /// Returns the signed bank angle in degrees between the track's normal and the normal it would
    /// have with no roll. The pitch of forward against its flat projection, negated when climbing,
    /// rotates world up about the axis across the track to build that unrolled normal. The sign
    /// comes from whether the cross of the two normals points along forward. Example: forward
    /// (0,0,1), normal (0.5,0.866,0) gives 30 degrees, cross (0,0,-0.5), dot -0.5, so -30.
    /// </summary>
    public static float ComputeAngleOfPoint(Vector3 currentNormal, Vector3 forward)
    {
        Vector3 flat = forward;
        flat.y = 0;
        float angle = Vector3.Angle(flat, forward);
        if (forward.y > 0)
        {
            angle *= -1;
        }
        Vector3 gizmoAxis = Vector3.Cross(forward, Vector3.up);
        gizmoAxis.Normalize();
        Quaternion quaternion = Quaternion.AngleAxis(angle, gizmoAxis);
        Vector3 normalTo = quaternion * Vector3.up;
        float angleBetweenNormals = Vector3.Angle(normalTo, currentNormal);
        Vector3 cross = Vector3.Cross(normalTo, currentNormal);
        float dot = Vector3.Dot(cross, forward);
        if (dot < 0)
        {
            angleBetweenNormals *= -1;
        }

        return angleBetweenNormals;
    }

    /// <summary>
    /// Post and base always follow the flag. Corner and beam follow it only for side posts or
    /// inverted coasters, so a center post's hidden corner stays hidden when shown again.
    /// </summary>
    public void SetActive(bool active, CoasterTypeEnum coasterType)
    {
        this.active = active;
        localBase.SetActive(active);
        localPost.SetActive(active);
        if (type != PostType.Center || coasterType == CoasterTypeEnum.Inverted)
        {
            localCorner.SetActive(active);
            if (localHorizontal != null)
            {
                localHorizontal.SetActive(active);
            }
        }
    }

    public bool IsActive
    {
        get
        {
            return active;
        }
    }

    /// <summary>
    /// Inverted is the only case that also sets the horizontal beam name; None, Color and any
    /// unlisted type fall back to the steel set.
    /// </summary>
    private static void SetPostPrefabsByCoasterType(CoasterTypeEnum coasterType)
    {
        currentCoasterType = coasterType;
        switch (coasterType)
        {
            case CoasterTypeEnum.Metallic:
                postPrefabName = PostPrefabMetallic;
                postBasePrefabName = PostBasePrefabMetallic;
                postCornerPrefabName = PostCornerPrefabMetallic;
                break;
            case CoasterTypeEnum.Winged:
                postPrefabName = PostPrefabWinged;
                postBasePrefabName = PostBasePrefabWinged;
                postCornerPrefabName = PostCornerPrefabWinged;
                break;
            case CoasterTypeEnum.Inverted:
                postPrefabName = PostPrefabInverted;
                postBasePrefabName = PostBasePrefabInverted;
                postCornerPrefabName = PostCornerPrefabInverted;
                postHorizontalPrefabName = PostHorizontalPrefabInverted;
                break;
            case CoasterTypeEnum.Wooden:
                postPrefabName = PostPrefabWooden;
                postBasePrefabName = PostBasePrefabWooden;
                postCornerPrefabName = PostCornerPrefabWooden;
                break;
            case CoasterTypeEnum.Hyper:
                postPrefabName = PostPrefabHyper;
                postBasePrefabName = PostBasePrefabHyper;
                postCornerPrefabName = PostCornerPrefabHyper;
                break;
            case CoasterTypeEnum.Dive:
                postPrefabName = PostPrefabDive;
                postBasePrefabName = PostBasePrefabDive;
                postCornerPrefabName = PostCornerPrefabDive;
                break;
            case CoasterTypeEnum.Accelerator:
                postPrefabName = PostPrefabAccelerator;
                postBasePrefabName = PostBasePrefabAccelerator;
                postCornerPrefabName = PostCornerPrefabAccelerator;
                break;
            case CoasterTypeEnum.None:
            case CoasterTypeEnum.Color:
            default:
                postPrefabName = PostPrefabSteel;
                postBasePrefabName = PostBasePrefabSteel;
                postCornerPrefabName = PostCornerPrefabSteel;
                break;
        }

        // Example: a database maximum height of 5 gives an allowed height of 50.
        maxHeightAllowed = CoasterDatabase.CoasterLimitationsDatabase[coasterType].maxHeight * 10;
    }


    /// <summary>
    /// Builds a column for one spline point. The post, base and corner are copied from the static
    /// prefabs, which PreloadPostsForType must have finished loading; any missing prefab is skipped
    /// with an error.
    /// </summary>
    public Post(SplineComputer computer, CoasterTypeEnum coasterType, SplinePoint point, int index, GameObject parent, PostType type = PostType.Center)
    {
        this.type = type;
        pointIndex = index;
        position = point.position;
        this.height = position.y;
        position.y = 0;
        this.active = true;
        this.coasterType = coasterType;
        splineComp = computer;
		
        if (postPrefab != null)
        {
            // Example: a prefab 2 units tall under a point at y 10 gets a y scale of 5.
            postHeight = postPrefab.GetComponentInChildren<Renderer>().bounds.size.y;
            float heightToApply = this.height / postHeight;

            localPost = GameObject.Instantiate(postPrefab);
            localPost.name = "post";
            localPost.transform.position = position;
            localPost.transform.localScale = new Vector3(1, heightToApply, 1);
            localPost.transform.parent = parent.transform;

            currentCoasterEntity.ApplyCurrentColorDataToPart(localPost);
        }
        else
        {
            DebugTools.LogError("Could not load post for coaster, visuals could be wrong!");
        }

        if (postBasePrefab != null)
        {
            localBase = GameObject.Instantiate(postBasePrefab);
            localBase.name = "base";
            localBase.transform.position = position;
            localBase.transform.parent = parent.transform;
            currentCoasterEntity.ApplyCurrentColorDataToPart(localBase);
        }
        else
        {
            DebugTools.LogError("Could not load post base for coaster, visuals could be wrong!");
        }

        if (cornerPrefab != null)
        {
            localCorner = GameObject.Instantiate(cornerPrefab);
            // Corner size is read from the placed instance's renderer bounds and later drives the
            // height subtraction and sideways offset.
            localCornerHeight = localCorner.GetComponentInChildren<Renderer>().bounds.size.y;
            localCornerWidth = localCorner.GetComponentInChildren<Renderer>().bounds.size.x;
            localCorner.name = "corner";
            localCorner.transform.position = point.position;
            localCorner.transform.parent = parent.transform;

            currentCoasterEntity.ApplyCurrentColorDataToPart(localCorner);

            // An inverted corner starts shown at the track point; on other coasters it is moved
            // down by its own height.
            if (coasterType == CoasterTypeEnum.Inverted)
            {
                localCorner.SetActive(true);
            }
            else
            {
                localCorner.transform.position -= new Vector3(0, localCornerHeight, 0);
            }
        }
        else
        {
            DebugTools.LogError("Could not load post corner for coaster, visuals could be wrong!");
        }

        // Depends on the static coaster type and a loaded beam prefab, not on the coasterType
        // argument.
        if (currentCoasterType == CoasterTypeEnum.Inverted && horizontalPrefab != null)
        {
            localHorizontal = GameObject.Instantiate(horizontalPrefab);
            localHorizontal.name = "postHorizontal";
            localHorizontal.transform.position = point.position;
            localHorizontal.transform.localScale = new Vector3(1, 1, 1);
            localHorizontal.transform.parent = parent.transform;

            currentCoasterEntity.ApplyCurrentColorDataToPart(localHorizontal);
        }

        // Shadows are turned off only once post, base and corner all exist.
        if (localPost != null && localBase != null && localCorner != null)
        {
            ShadowsEnabled(false);
        }

        // Reset so the call below always sees a change and lays out the parts; without a spline
        // the parts keep their initial placement.
        this.type = PostType.None;
        if (computer != null)
        {
            Vector3 forward = CoasterTools.ComputeTangentVectorInPosition(computer, point.position);
            float angle = CoasterTools.ComputeAngleOfPoint(point.normal, forward);
            UpdateTypeOfPost(angle, forward, point);
        }
    }
}
