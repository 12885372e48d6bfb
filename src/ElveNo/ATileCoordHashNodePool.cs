/*
 * Keeps a growable list of reusable priority-queue nodes that each carry a tile hash, handed out
 * in list order by a moving FreeIndex. Alloc takes the next pre-made node, or appends a new one
 * and logs a warning when the list is used up. Dealloc only clears the Used flag and does not move
 * FreeIndex. Slots are therefore reused only after Clear resets every handed-out node and sets
 * FreeIndex back to zero. Init pre-sizes the list.
 */
using System;
using System.Collections.Generic;

using Priority_Queue;

namespace ElveNo
{
	public class ATileCoordHashNode : FastPriorityQueueNode
	{
		public int TileHash;
		public bool Used = false;
	}

	// For GC
	public class ATileCoordHashNodePool
	{
		public int FreeIndex;
		private List<ATileCoordHashNode> Nodes = new List<ATileCoordHashNode>();

		public void Init(int initNodes)
		{
			for (int i=0; i<initNodes; i++)
			{
				Nodes.Add(new ATileCoordHashNode());
			}
			FreeIndex = 0;
		}

		public ATileCoordHashNode Alloc(int coordHash)
		{
			if(FreeIndex < Nodes.Count)
			{
				int ci = FreeIndex;
				++FreeIndex;
				// The node is reused as-is: only its hash and Used flag are set here.
				Nodes[ci].TileHash = coordHash;
				Nodes[ci].Used = true;
				return Nodes[ci];
			}
			else
			{
				ATileCoordHashNode n = new ATileCoordHashNode();
				n.TileHash = coordHash;
				n.Used = true;
				Nodes.Add(n);
				// FreeIndex moves past the appended node, so afterwards it equals Nodes.Count and
				// the next Alloc also appends.
				++FreeIndex;
				ALogger.LogWarningFormat("TileCoordHashNodePool realloc to {0}", Nodes.Count);
				return n;
			}
		}

		public void Dealloc(ATileCoordHashNode n)
		{
			if(!n.Used)
			{
				ALogger.LogWarningFormat("ATileCoordHashNodePool attempting to free unused node!");
			}
			n.Used = false;
		}

		public void Clear()
		{
			// Only the nodes below FreeIndex were handed out, so only those need resetting.
			for(int i=0; i<FreeIndex; i++)
			{
				ATileCoordHashNode n = Nodes[i];
				n.Used = false;
				n.TileHash = 0;
			}
			FreeIndex = 0;
		}
	}
}
