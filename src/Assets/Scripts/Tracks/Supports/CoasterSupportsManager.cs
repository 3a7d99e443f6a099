using System;
using System.Collections.Generic;

using Dreamteck.Splines;
using UnityEngine;

using GeneratedEnums = Evrivik.RCTM.GeneratedEnums;

/// <summary>
/// A manager for a CoasterController's posts of the type "Wooden", "Suspended" and other types, depending of the CoasterType (maybe the CoasterType should not be visible here).
/// The instancing behavior will change from one coaster type to another.
/// </summary>
public class CoasterSupportsManager : MonoBehaviour
{
    private static readonly string WoodenSupportPrefab = "WoodenSupportBuilder";
    private static readonly string WoodenSupportsObjectName = "WoodenSupports";

    /// <summary>
    /// A reference to the dynamic mesh combiner by coaster type - If it does not exist then it is possible to instantiate Posts independently for the different coaster types.
    /// </summary>
    private WoodenSupportBuilder woodenSupportBuilder;

    /// <summary>
    /// The type of the coaster owning this manager.
    /// </summary>
    protected GeneratedEnums.CoasterTypeEnum coasterType;

    public bool isReady = true;

    private List<Post> postList = new List<Post>();

    public CoasterSupportsManager AttachToParent(GameObject parent)
    {
        transform.parent = parent.transform;
        return this;
    }

    /// <summary>
    /// Gets the type of the coaster.
    /// </summary>
    /// <value>The type of the coaster.</value>
    public GeneratedEnums.CoasterTypeEnum CoasterType { get { return coasterType; } }

    /// <summary>
    /// Sets the type of the coaster for which we are making supports.
    /// Apart from setting the mesh (if necessary) or a shader for the supports of this CoasterController, 
    /// this method should direct to different behaviors, maybe even contain some of them, when instantiating new Posts.
    /// </summary>
    /// <param name="type">Type.</param>
    public void SetCoasterType(GeneratedEnums.CoasterTypeEnum type)
    {
        // The type can be set only once: while it is anything other than None, later calls return
        // without changing it or loading another builder.
        if (coasterType != GeneratedEnums.CoasterTypeEnum.None)
            return;

        coasterType = type;

        if (coasterType == GeneratedEnums.CoasterTypeEnum.Wooden)
        {
            // isReady stays false until OnCoasterSupportLoaded runs, which may be later through
            // the asset loader callback when the prefab is not found under Resources.
            isReady = false;

            GameObject prefab = Resources.Load<GameObject>(CoasterEditor.CoasterResourcesFolder + WoodenSupportPrefab);
            if (prefab == null)
            {
                ResourceLoader.GetPrefabFromAsset(WoodenSupportPrefab, null, OnCoasterSupportLoaded);
            }
            else
            {
                OnCoasterSupportLoaded(null, prefab);
            }
        }            
    }

    void OnCoasterSupportLoaded(object callbackParameter, GameObject prefab)
    {                
        // Ready is reported even when no prefab arrived, so a ready manager may still have no
        // woodenSupportBuilder; the wooden helpers below check for null for that reason.
        isReady = true;
        if (prefab != null)
        {
            GameObject go = GameObject.Instantiate(prefab);
            go.name = WoodenSupportsObjectName;
            // The builder is a sibling of this manager rather than a child, so destroying the
            // manager does not remove it; OnDestroy destroys it explicitly.
            go.transform.parent = transform.parent;

            woodenSupportBuilder = go.GetComponent<WoodenSupportBuilder>();
            ResourceLoader.UnloadAssetBundle(prefab.name, false);
        }
    }

    /// <summary>
    /// Adds a post to the manager, the method is depeding of the coaster type set in the Manager.
    /// </summary>
    /// <returns>The post.</returns>
    /// <param name="computer">Computer.</param>
    /// <param name="coasterType">Coaster type provided by the asking object.</param>
    /// <param name="point">Point.</param>
    /// <param name="pointIndex">Point index.</param>
    /// <param name="type">Type.</param>
    public Post AddPost(SplineComputer computer, GeneratedEnums.CoasterTypeEnum coasterType, SplinePoint point, int pointIndex, Post.PostType type = Post.PostType.Center)
    {
        //Checks whether the manager has a type yet
        if (this.coasterType == GeneratedEnums.CoasterTypeEnum.None)
        {
            return null;
        }

        // The Post is built with the caller's coasterType argument, while the manager's own type
        // only gates whether any post is made.
        Post newPost = new Post(computer, coasterType, point, pointIndex, gameObject);
        // The post is listed even when it will be deactivated, so index lookups and PostCount
        // still include it.
        postList.Add(newPost);

        //If the position is not suitable for storing a post, avoid instancing the support.
        if (!CanPlacePost(point.position))
        {
            // Inactive posts stay in the list but are left out of MeshCount for non-wooden types.
            newPost.SetActive(false, coasterType);
        }

        return newPost;
    }

    /// <summary>
    /// Destroys/Disposes all posts for this Coaster Controller.
    /// </summary>
    public void DestroyAllPosts()
    {
        foreach (var post in postList)
        {
            post.Dispose();
        }

        postList.Clear();
    }

    public void OnDestroy()
    {
        DestroyAllPosts();
        if (woodenSupportBuilder != null)
        {
            Destroy(woodenSupportBuilder.gameObject);
            woodenSupportBuilder = null;
        }
    }

    /// <summary>
    /// Finds the post in an index of the SplinePoint list
    /// </summary>
    /// <returns>The post by point index.</returns>
    /// <param name="index">Index.</param>
    public Post FindPostByPointIndex(int index)
    {
        return postList.Find((Post entry) =>
        {          
            return entry.pointIndex == index;
        });
    }

    /// <summary>
    /// Turns on and off the shadows in all Posts of the given CoasterController.
    /// </summary>
    /// <param name="enabled">If set to <c>true</c> enabled.</param>
    public void ShadowsEnabled(bool enabled)
    {
        var count = postList.Count;
        for (int i = 0; i < count; i++)
        {
            postList[i].ShadowsEnabled(enabled);
        }
    }

    /// <summary>
    /// Queries the parkManager to see if the position gets a blocked square in the World soil and nothing on top of it.
    /// </summary>
    /// <returns><c>true</c>, if can place post was caned, <c>false</c> otherwise.</returns>
    /// <param name="position">Position.</param>
    public bool CanPlacePost(Vector3 position)
    {
        World world = ParkManager.currentParkManager.GetWorld();
        WorldBlock block = world.GetBlockAtPosition(position);
        // A null block gives false, as does a block that is not Blocked or that already holds a
        // park entity.
        return block != null && block.Status == Evrivik.RCTM.Core.AI.Node.NodeStatus.Blocked && block.ParkEntity == null;
    }

    public void RemovePostByIndex(int index)
    {
        Post foundPost = FindPostByPointIndex(index);
        if (foundPost != null)
        {
            postList.Remove(foundPost);
            foundPost.Dispose();
        }
    }

    public void RemovePost(Post post)
    {
        // The post is disposed even if it was not in the list, and other posts keep their indexes.
        postList.Remove(post);
        post.Dispose();
    }

    /// <summary>
    /// Remaps the index of each post to the point they're referring to them.
    /// </summary>
    /// <param name="point">Point.</param>
    /// <param name="StartIndex">Start index.</param>
    public bool RemapPostIndexes(ref Node[] point, int StartIndex)
    {
        // Posts are matched to nodes by list position, point[StartIndex + i] to postList[i], so
        // this needs exactly one node per post in the same order. If a node yields no point index,
        // that post keeps its old index.
        if (postList.Count != point.Length - StartIndex)
        {
            return false;
        }

        for (int i = 0; i < postList.Count; i++)
        {
            int newPointIndex;
            if(CoasterTools.GetPointIndexFromNode(point[i + StartIndex], out newPointIndex))
                postList[i].pointIndex = newPointIndex;
        }
        return true;
    }

    /// <summary>
    /// Adjusts the index of each Posts when another one is inserted in the middle of the splinecomputer so that the indexes point to the correct position.
    /// </summary>
    /// <param name="index">Index.</param>
    /// <param name="places">Places.</param>
    public void MovePostIndexesFromIndex(int index, int places = 1)
    {
        for (int i = 0; i < postList.Count; i++)
        {
            // With index 3 and places 2, a post at 3 moves to 5, one at 7 to 9, and one at 2 is
            // unchanged.
            if (postList[i].pointIndex >= index)
            {
                postList[i].pointIndex += places;
            }
        }
    }

    /// <summary>
    /// Adds a post and moves the others so that the same type of positioning is applied to them.
    /// </summary>
    /// <returns>The post.</returns>
    /// <param name="computer">Computer.</param>
    /// <param name="index">Index.</param>
    /// <param name="point">Point.</param>
    /// <param name="type">Type.</param>
    public Post InsertPost(SplineComputer computer, int index, SplinePoint point, Post.PostType type = Post.PostType.Center)
    {
        //move the other posts
        for (int i = 0; i < postList.Count; i++)
        {                        
            // Existing posts are shifted before adding, so the new post is the only one at index.
            // The new post is appended at the end of the list, so list order no longer follows
            // point order.
            if (postList[i].pointIndex >= index)
            {
                postList[i].pointIndex++;
            }
        }

        // This passes the manager's own coaster type and returns null while that type is None.
        return AddPost(computer, coasterType, point, index, type);
    }

    /// <summary>
    /// Removes a post and re-indexes the other.
    /// </summary>
    /// <param name="index">Index.</param>
    public void RemovePostAndReIndex(int index)
    {
        Post foundPost = FindPostByPointIndex(index);
        if (foundPost != null)
        {
            // The post is removed before the shift, so with index 4 the posts at 5 and 6 become 4
            // and 5. Nothing is shifted when no post has that index.
            postList.Remove(foundPost);
            foundPost.Dispose();

            for (int i = 0; i < postList.Count; i++)
            {
                if (postList[i].pointIndex >= index)
                {
                    postList[i].pointIndex--;
                }
            }
        }
    }

    /// <summary>
    /// The amount of posts created until the moment when the call is made.
    /// </summary>
    /// <value>The post count.</value>
    public int PostCount { get { return postList.Count; } }

    /// <summary>
    /// The number of meshes/meshcombiners is created and the resulting amount should show how many meshes are being created by this component. Mostly used for efficiency.
    /// For the Dynamic meshcombiner, the count comes from the wooden support builder.
    /// </summary>
    /// <value>The mesh count.</value>
    public int MeshCount
    {
        get
        {
            if (coasterType != GeneratedEnums.CoasterTypeEnum.Wooden)
            {
                int visible = 0;
                int NumberOfPosts = postList.Count;
                for (int i = 0; i < NumberOfPosts; i++)
                {
                    if (postList[i].IsActive)
                    {
                        visible++;
                    }
                }

                // Each visible post counts as 3 meshes, or 4 for Inverted coasters; with 5 active
                // posts on an Inverted coaster this gives 20.
                int NumberOfMeshesPerPost = coasterType != GeneratedEnums.CoasterTypeEnum.Inverted ? 3 : 4;
                return visible * NumberOfMeshesPerPost;
            }
            // For Wooden coasters this requires woodenSupportBuilder to be set, which is not the
            // case while loading or when no prefab was loaded.
            return woodenSupportBuilder.MeshesCount();
        }
    }


    /// <summary>
    /// This returns the manager's own list, so changes made by callers change the manager's posts.
    /// </summary>
    public List<Post> Posts { get { return postList; } }

    public void SetEditionModeForWoodenCoaster(bool edit)
    {
        if (coasterType == GeneratedEnums.CoasterTypeEnum.Wooden && woodenSupportBuilder != null)
        {            
            woodenSupportBuilder.Editing = edit;
        }
    }

    public void SetComputerOnWoodenCoasterBuilder(SplineComputer computer)
    {
        if (coasterType == GeneratedEnums.CoasterTypeEnum.Wooden && woodenSupportBuilder != null)
        {
            woodenSupportBuilder.SetComputer(computer);
        }
    }

    public void FastGenerateWoodenSupports()
    {
        if (coasterType == GeneratedEnums.CoasterTypeEnum.Wooden && woodenSupportBuilder != null)
        {
            woodenSupportBuilder.BuildInitialSupports();
        }
    }

    public List<GameObject> GetWoodenSupportUnits()
    {
        if (coasterType == GeneratedEnums.CoasterTypeEnum.Wooden && woodenSupportBuilder != null)
        {
            return woodenSupportBuilder.GetWoodenSupportUnits();
        }
        // Null is returned for non-wooden coasters and while no builder exists.
        return null;
    }

    public void ForceUpdate()
    {
        if (coasterType == GeneratedEnums.CoasterTypeEnum.Wooden && woodenSupportBuilder != null)
        {            
            woodenSupportBuilder.ForceUpdate();
        }
    }

    public void AdjustPosts()
    {
        for(int i = 0; i < postList.Count; i++)
        {
            postList[i].AdjustPost();
        }
    }
}
