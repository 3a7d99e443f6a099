/*
 * Places support posts along a spline by stepping a follower forward until the horizontal gap from
 * the previous stop reaches width. BuildInitialSupports refills woodenSupports with newly created,
 * fast-generated posts. LateUpdate reruns placement while Editing is on, or once after
 * ForceUpdate. That pass moves existing posts by index, creates more if needed and hides the
 * surplus. MeshesCount and GetWoodenSupportUnits read the active WoodenSupport children.
 */
using System.Collections.Generic;
using UnityEngine;
using Dreamteck.Splines;

public class WoodenSupportBuilder : MonoBehaviour
{
	[SerializeField]
	protected SplineFollower follower;
	[SerializeField]
	float width = 2.5f;
	[SerializeField]
	GameObject supportPrefab;

	/// <summary>
	/// Posts in stop order along the spline, so a later pass can move post i to stop i instead of
	/// creating it again.
	/// </summary>
	protected List<GameObject> woodenSupports = new List<GameObject>();
	protected bool editing = false;

	public bool Editing { get { return editing; } set { editing = value; } }

	/// <summary>
	/// Set by ForceUpdate and cleared at the start of the next pass, so it triggers exactly one
	/// pass even when not editing.
	/// </summary>
	protected bool forceUpdate = false;

	public void BuildInitialSupports()
	{
		if (follower == null || supportPrefab == null)
		{
			return;
		}

		if (follower.computer == null)
		{
			return;
		}

		SplineComputer computer = follower.computer;
		double totalLength = computer.CalculateLength();

		follower.SetPercent(0);
		follower.Restart();
		SplineResult startResult = computer.Evaluate(0);
		float lastDistance = 0;
		Vector3 startDirection = startResult.direction;
		int supportCount = 0;

		float percent = 0;
		SplineResult followerResult = startResult;
		woodenSupports.Clear();
		// The post is placed before advancing, so the stop that first reaches 0.99 of the spline
		// gets no post and ends the loop.
		while (percent < 0.99)
		{
			GameObject newSupport = Instantiate(supportPrefab);
			newSupport.name = "post" + woodenSupports.Count;
			newSupport.transform.position = followerResult.position;
			Vector3 flatDirection = followerResult.direction;
			// Dropping the vertical part turns the post only around the vertical axis, so it stays
			// upright on slopes.
			flatDirection.y = 0;
			newSupport.transform.rotation = Quaternion.LookRotation(flatDirection);
			// Keeping the world position preserves the placement just set. As a child, the post is
			// found by MeshesCount and GetWoodenSupportUnits.
			newSupport.transform.SetParent(this.transform, true);
			newSupport.GetComponent<WoodenSupport>().Show(true);
			newSupport.GetComponent<WoodenSupport>().FastGenerate();
			woodenSupports.Add(newSupport);
			followerResult = MoveFollowerUntilReachingPostSeparation(ref lastDistance, ref startDirection);
			percent = (float)followerResult.percent;
		}
	}

	public void LateUpdate()
	{
		SpecificUpdate();
	}
	public void SpecificUpdate()
	{
		if (!editing && !forceUpdate)
		{
			return;
		}

		if (forceUpdate)
		{
			forceUpdate = false;
		}

		if (follower == null || supportPrefab == null)
		{
			return;
		}

		if (follower.computer == null)
		{
			return;
		}

		SplineComputer computer = follower.computer;
		double totalLength = computer.CalculateLength();
		int estimatedCount = (int)(totalLength / width);
		
		follower.SetPercent(0);
		follower.Restart();
		SplineResult startResult = computer.Evaluate(0);
		float lastDistance = 0;
		Vector3 startDirection = startResult.direction;
		int supportCount = 0;

		float percent = 0;
		SplineResult followerResult = startResult;
		while (percent < 0.99)
		{
			// Reuse an existing post for this stop and create one only when the list is too short.
			if (supportCount < woodenSupports.Count)
			{
				woodenSupports[supportCount].transform.position = followerResult.position;
				Vector3 flatDirection = followerResult.direction;
			flatDirection.y = 0;
			woodenSupports[supportCount].transform.rotation = Quaternion.LookRotation(flatDirection);
				woodenSupports[supportCount].GetComponent<WoodenSupport>().Show(true);
			}
			else
			{
				GameObject newSupport = Instantiate(supportPrefab);
				newSupport.name = "post" + woodenSupports.Count;
				newSupport.transform.position = followerResult.position;
				Vector3 flatDirection = followerResult.direction;
			flatDirection.y = 0;
			newSupport.transform.rotation = Quaternion.LookRotation(flatDirection);
				newSupport.transform.SetParent(this.transform, true);
				newSupport.GetComponent<WoodenSupport>().Show(true);
				woodenSupports.Add(newSupport);
			}

			supportCount++;
			followerResult = MoveFollowerUntilReachingPostSeparation(ref lastDistance, ref startDirection);
			percent = (float)followerResult.percent;
		}
		// Posts beyond the last stop are hidden, not destroyed, so a longer spline later can reuse
		// them.
		if (supportCount < woodenSupports.Count)
		{
			for (; supportCount < woodenSupports.Count; supportCount++)
			{
				woodenSupports[supportCount].GetComponent<WoodenSupport>().Show(false);
			}
		}
	}

	public void SetComputer(SplineComputer computer)
	{
		if (follower == null)
		{
			return;
		}
		follower.computer = computer;
	}

	public void ForceUpdate()
	{
		forceUpdate = true;
	}

	/// <summary>
	/// Restarts at lastDistance and steps 1.6666666 spline units until the horizontal gap reaches
	/// width or 0.99 is reached. With width 2.5 on a flat straight track, one step gives a gap of
	/// 1.67 and two give 3.33, so posts end up 3.33 apart.
	/// </summary>
	protected SplineResult MoveFollowerUntilReachingPostSeparation(ref float lastDistance, ref Vector3 startDirection)
	{
		float step = 1.6666666f;
		float traveledDistance = lastDistance;
		follower.SetPercent(0);
		follower.Restart();
		follower.SetDistance(lastDistance);
		Vector3 startPosition = follower.followResult.position;
		// Only horizontal spacing counts, so on climbs the stops spread over more spline length.
		startPosition.y = 0;
		Vector3 currentPosition = Vector3.zero;
		Vector3 vectorDiff;
		do
		{
			traveledDistance += step;
			follower.SetDistance(traveledDistance);
			currentPosition = follower.followResult.position;
			currentPosition.y = 0;
			vectorDiff = (startPosition - currentPosition);
		}
		while (vectorDiff.magnitude < width && follower.followResult.percent < 0.99);
		// Written back so the caller's next call continues from this stop.
		lastDistance = traveledDistance;
		startDirection = follower.followResult.direction;
		return follower.followResult;
	}

	public void OnDestroy()
	{
		// Only drops the list's references; the post objects are not destroyed here.
		woodenSupports.Clear();
	}

	public int MeshesCount()
	{
		// Counts every active WoodenSupport child, whether or not it is in woodenSupports.
		int res = 0;
		var allPosts = GetComponentsInChildren<WoodenSupport>();
		for (int i = 0, l = allPosts.Length; i < l; i++)
		{
			if (allPosts[i].gameObject.activeInHierarchy)
			{
				res += allPosts[i].MeshesCount();
			}
		}
		return res;
	}

	public List<GameObject> GetWoodenSupportUnits()
	{
		int totalCount = MeshesCount();
		// The capacity is only a sizing hint; the list holds only the units that are active in the
		// hierarchy.
		List<GameObject> res = new List<GameObject>( totalCount );
		var allPosts = GetComponentsInChildren<WoodenSupport>();
		for(int i = 0, l = allPosts.Length; i < l; i++)
		{
			if (allPosts[i].gameObject.activeInHierarchy)
			{
				var units = allPosts[i].Units;
				var unitsCount = units.Count;
				for (int j = 0; j < unitsCount; j++)
				{
					if (units[j].activeInHierarchy)
					{
						res.Add(units[j]);
					}
				}
			}
		}
		return res;
	}
}
