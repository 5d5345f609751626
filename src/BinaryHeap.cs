/*
 * Keeps a min-heap of float costs in one static list that every caller shares. The smallest value
 * sits at index 0, and the children of index i are at 2i+1 and 2i+2. InsertToHeap and
 * RemoveFromHeap work on the values alone and log the list after each change. The InsertToList and
 * RemoveFromList overloads repeat each swap on a caller's ANode or Node list, so position i there
 * stays paired with heapF[i]. ResetList empties the shared list.
 */
using UnityEngine; 
using System.Collections.Generic;
public class BinaryHeap : MonoBehaviour
{	
	static List<float> heapF = new List<float>();
	
	public static void ResetList(){
		heapF = new List<float>();
	}
	
	public static void InsertToHeap (float val)
    {
        heapF.Add(val); //add to back of heap
        int curr = heapF.Count - 1;
        string newStr;
        // Sift up, for example: inserting 1 into [2, 5, 3] adds it at index 3. It swaps with index
        // 1 (holding 5), then with index 0 (holding 2), giving [1, 2, 3, 5].
        while (curr > 0) //percolate up
        {
            int parent = (curr - 1) / 2;
            if (heapF[curr] < heapF[parent]) //if the new node is less than the parent node, then switch.
            {
                heapF[curr] = heapF[parent];
                // Writing val straight into the parent completes the swap, because the value
                // moving up is always the one just added.
                heapF[parent] = val;
                curr = parent;
            }
            else
            {
                break;
            }
        }
        newStr = string.Empty;
        foreach (float f in heapF)
        {
            newStr += f.ToString("f1") + "  -  ";
        }
        Debug.Log(newStr); //print to log
        
    }
	
	public static void RemoveFromHeap (int pos) //Removing random node
    {
        // Fills the hole at pos with the last value and shrinks the list, then sifts that value
        // down, so pos must be a valid index of a non-empty list.
        heapF[pos] = heapF[heapF.Count - 1];
        heapF.RemoveAt(heapF.Count - 1);
        int i = pos;
        while (i < heapF.Count) //percolate down
        {
            int lChild = (i * 2 + 1);
            int rChild = (i * 2 + 2);
            int child = lChild;
            if (rChild < heapF.Count)
                if (heapF[lChild] > heapF[rChild]) //select the child that has the smaller value 
                    child = rChild;
            if (child < heapF.Count && heapF[i] > heapF[child]) // if node selected is greater than its child then switch
            {
                float temp = heapF[i];
                heapF[i] = heapF[child];
                heapF[child] = temp;
                i = child;
            }
            else
                break;
        }
        string newStr = string.Empty;
        foreach (float f in heapF)
        {
            newStr += f.ToString("f1") + "  -  ";
        }
        Debug.Log(newStr);
    }
	
	public static List<ANode> InsertToList (List<ANode> nodeList, float val)
    {
        heapF.Add(val);
        // nodeList must already hold the new node at its end, since the swaps below index nodeList
        // at the same positions as heapF.
        int curr = heapF.Count - 1;
        while (curr > 0)
        {
            int parent = (curr - 1) / 2;
            // Using <= lets a new value rise past an equal parent, so among equal costs the latest
            // insert ends nearest the top.
            if (heapF[curr] <= heapF[parent])
            {
                float tempF = heapF[curr];
                heapF[curr] = heapF[parent];
                heapF[parent] = tempF;
                ANode tempN = nodeList[curr];
                nodeList[curr] = nodeList[parent];
                nodeList[parent] = tempN;
                curr = parent;
            }
            else
                break;
        }
        return nodeList;
    }
	
	public static List<ANode> RemoveFromList (List<ANode> nodeList, int pos)
    {
        // Only heapF gets the last-into-pos move and removal here. nodeList must receive the same
        // change from the caller, or the two lists fall out of step.
        heapF[pos] = heapF[heapF.Count - 1];
        heapF.RemoveAt(heapF.Count - 1);
        int i = pos;
        while (i < heapF.Count)
        {
            int lChild = (i * 2 + 1);
            int rChild = (i * 2 + 2);
            int child = lChild;
            if (child < heapF.Count)
            {
                if (rChild < heapF.Count)
                    if (heapF[lChild] >= heapF[rChild])
                        child = rChild;
                if (child < heapF.Count && heapF[i] >= heapF[child])
                {
                    float tempF = heapF[i];
                    heapF[i] = heapF[child];
                    heapF[child] = tempF;
                    ANode tempN = nodeList[i];
                    nodeList[i] = nodeList[child];
                    nodeList[child] = tempN;
                    i = child;
                }
                else
                    break;
            }
            else
                break;
        }
        return nodeList;
    }
	
	public static List<Node> InsertToList (List<Node> nodeList, float val)
    {
        heapF.Add(val);
        int curr = heapF.Count - 1;
        while (curr > 0)
        {
            int parent = (curr - 1) / 2;
            if (heapF[curr] <= heapF[parent])
            {
                float tempF = heapF[curr];
                heapF[curr] = heapF[parent];
                heapF[parent] = tempF;
                Node tempN = nodeList[curr];
                nodeList[curr] = nodeList[parent];
                nodeList[parent] = tempN;
                curr = parent;
            }
            else
                break;
        }
        return nodeList;
    }
	
	public static List<Node> RemoveFromList (List<Node> nodeList, int pos)
    {
        // Same sift-down as the ANode overload, with the child < Count check folded into the swap
        // test instead of an outer if.
        heapF[pos] = heapF[heapF.Count - 1];
        heapF.RemoveAt(heapF.Count - 1);
        int i = pos;
        while (i < heapF.Count)
        {
            int lChild = (i * 2 + 1);
            int rChild = (i * 2 + 2);
            int child = lChild;
            if (rChild < heapF.Count)
                if (heapF[lChild] >= heapF[rChild])
                    child = rChild;
            if (child < heapF.Count && heapF[i] >= heapF[child])
            {
                float tempF = heapF[i];
                heapF[i] = heapF[child];
                heapF[child] = tempF;
                Node tempN = nodeList[i];
                nodeList[i] = nodeList[child];
                nodeList[child] = tempN;
                i = child;
            }
            else
                break;
        }
        return nodeList;
    }
}
