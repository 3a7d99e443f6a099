using System.Collections;
using System.Collections.Generic;

namespace Evrivik.RCTM.Core.AI
{
	/// <summary>
	/// A* over the world's blocks: a node is entered through its connections (their cost is the walked distance)
	/// when it is open (a path), or when it is the destination itself.
	/// </summary>
	public class Pathfinder
	{
		// How many nodes the asynchronous search expands before it yields a frame.
		private const int NodesExpandedPerFrame = 256;

		private class SearchNode
		{
			public Node node;
			public SearchNode parent;
			public float costFromOrigin;
			public float estimatedCostToDestination;

			public float TotalCost
			{
				get { return costFromOrigin + estimatedCostToDestination; }
			}
		}

		private class Search
		{
			private readonly Node destination;
			private readonly List<SearchNode> open = new List<SearchNode>();
			private readonly Dictionary<System.Guid, SearchNode> visited = new Dictionary<System.Guid, SearchNode>();
			private readonly HashSet<System.Guid> closed = new HashSet<System.Guid>();

			public SearchNode Closest { get; private set; }
			public SearchNode Found { get; private set; }

			public Search(Node origin, Node destination)
			{
				this.destination = destination;
				SearchNode start = new SearchNode();
				start.node = origin;
				start.costFromOrigin = 0f;
				start.estimatedCostToDestination = Estimate(origin);
				open.Add(start);
				visited[origin.UniqueId] = start;
				Closest = start;
			}

			public bool IsOver
			{
				get { return Found != null || open.Count == 0; }
			}

			public void Step()
			{
				int bestIndex = 0;
				for (int i = 1; i < open.Count; i++)
				{
					if (open[i].TotalCost < open[bestIndex].TotalCost)
					{
						bestIndex = i;
					}
				}
				SearchNode current = open[bestIndex];
				open.RemoveAt(bestIndex);
				closed.Add(current.node.UniqueId);

				if (current.estimatedCostToDestination < Closest.estimatedCostToDestination)
				{
					Closest = current;
				}
				if (current.node == destination)
				{
					Found = current;
					Closest = current;
					return;
				}

				List<Connection> connections = current.node.GetNeighbors();
				for (int i = 0; i < connections.Count; i++)
				{
					Node next = connections[i].toNode;
					if (next == null || closed.Contains(next.UniqueId) || (next.IsBlocked() && next != destination))
					{
						continue;
					}

					float cost = current.costFromOrigin + connections[i].cost;
					SearchNode known;
					if (visited.TryGetValue(next.UniqueId, out known))
					{
						if (cost < known.costFromOrigin)
						{
							known.costFromOrigin = cost;
							known.parent = current;
						}
						continue;
					}

					SearchNode added = new SearchNode();
					added.node = next;
					added.parent = current;
					added.costFromOrigin = cost;
					added.estimatedCostToDestination = Estimate(next);
					visited[next.UniqueId] = added;
					open.Add(added);
				}
			}

			private float Estimate(Node node)
			{
				return (float)System.Math.Sqrt(node.GetSqrDistance(destination.Get2DPositon()));
			}
		}

		/// <summary>
		/// Whether the destination can be reached from the origin.
		/// </summary>
		public bool AreNodesConnectedUsingAStar(Node origin, Node destination)
		{
			if (origin == null || destination == null)
			{
				return false;
			}

			Search search = new Search(origin, destination);
			while (!search.IsOver)
			{
				search.Step();
			}
			return search.Found != null;
		}

		/// <summary>
		/// Searches over several frames, then calls onFinished with whether the destination was reached, the nodes of
		/// the path from the origin (to the destination, or else to the reached node closest to it) and the path's cost.
		/// </summary>
		public IEnumerator AsyncRunAStar(Node origin, Node destination, System.Action<bool, List<Node>, float> onFinished)
		{
			if (origin == null || destination == null)
			{
				onFinished(false, new List<Node>(), 0f);
				yield break;
			}

			Search search = new Search(origin, destination);
			while (!search.IsOver)
			{
				for (int i = 0; i < NodesExpandedPerFrame && !search.IsOver; i++)
				{
					search.Step();
				}
				if (!search.IsOver)
				{
					yield return null;
				}
			}

			SearchNode end = search.Found != null ? search.Found : search.Closest;
			List<Node> path = new List<Node>();
			for (SearchNode step = end; step != null; step = step.parent)
			{
				path.Insert(0, step.node);
			}
			onFinished(search.Found != null, path, end.costFromOrigin);
		}
	}
}
