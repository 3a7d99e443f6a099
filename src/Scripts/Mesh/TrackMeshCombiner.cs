/*
 * Merges a track's extruded mesh and its support meshes into one mesh on this object, then parents
 * this object under the given visual components object and gives it the track's material. The
 * track mesh always takes slot zero of the combine array. Supports follow it: wooden support units
 * for wooden coasters, or active posts for the other types, as the supports manager's CoasterType
 * decides. Each source is added with its localToWorldMatrix, so the merged vertices come out in
 * world space.
 */
using Evrivik.RCTM.GeneratedEnums;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Start this script adding a combine mesh with the tracks on it
/// </summary>
public class TrackMeshCombiner : MonoBehaviour
{
    public TrackMeshCombiner()
	{
    }

    public void MeshCombineTracks(GameObject visualComponentsObject)
    {
        // Only the first ExtrudeMesh and the first CoasterSupportsManager found among the children
        // are used.
        Dreamteck.Splines.ExtrudeMesh trackMesh = visualComponentsObject.GetComponentInChildren<Dreamteck.Splines.ExtrudeMesh>();
        CoasterSupportsManager support = visualComponentsObject.GetComponentInChildren<CoasterSupportsManager>();

        //Verifica se a reconstrução é wooden ou não e extrai os dados necessários dos manager
        //caso necessitem dar disable em membros de seus corpos
        int supportsLength = 0;
        List<Post> supportsList = null;
        List<GameObject> woodenList = null;
        if (support.CoasterType != CoasterTypeEnum.Wooden)
        {
            // For non-wooden coasters, the size comes from the manager's MeshCount. The loop below
            // writes two to four entries per active post, so MeshCount must cover all of them.
            supportsLength = support.MeshCount;
        }
        else
        {
            woodenList = support.GetWoodenSupportUnits();
            supportsLength = woodenList.Count;
        }

        // One extra slot holds the track mesh at index 0, so 12 support meshes give an array of 13
        // entries.
        CombineInstance[] combine = new CombineInstance[supportsLength + 1];
        combine[0].mesh = trackMesh.GetComponent<MeshFilter>().mesh;
        combine[0].transform = trackMesh.transform.localToWorldMatrix;

        //Verificação da reconstrução
        if (support.CoasterType != CoasterTypeEnum.Wooden)
        {
            supportsList = support.Posts;
            // index starts after the track slot and advances only for meshes actually added, so
            // entries from active posts stay contiguous.
            int index = 1;
            for (int i = 0, iCount = supportsList.Count; i < iCount; i++)
            {
                if (supportsList[i].IsActive)
                {
                    combine[index].mesh = supportsList[i].PostObject.GetComponentInChildren<MeshFilter>().mesh;
                    combine[index].transform = supportsList[i].PostObject.GetComponentInChildren<MeshFilter>().transform.localToWorldMatrix;
                    index++;

                    combine[index].mesh = supportsList[i].BaseObject.GetComponentInChildren<MeshFilter>().mesh;
                    combine[index].transform = supportsList[i].BaseObject.GetComponentInChildren<MeshFilter>().transform.localToWorldMatrix;
                    index++;

                    // The post and base are always taken for an active post. The corner is added
                    // only while its object is active in the hierarchy, and the horizontal piece
                    // only when that object exists.
                    if (supportsList[i].CornerObject.activeInHierarchy)
                    {
                        combine[index].mesh = supportsList[i].CornerObject.GetComponentInChildren<MeshFilter>().mesh;
                        combine[index].transform = supportsList[i].CornerObject.GetComponentInChildren<MeshFilter>().transform.localToWorldMatrix;
                        index++;
                    }

                    if (supportsList[i].HorizontalObject != null)
                    {
                        combine[index].mesh = supportsList[i].HorizontalObject.GetComponentInChildren<MeshFilter>().mesh;
                        combine[index].transform = supportsList[i].HorizontalObject.GetComponentInChildren<MeshFilter>().transform.localToWorldMatrix;
                        index++;
                    }
                }
            }
        }
        else
        {
            // Wooden units map one-to-one onto slots 1 through supportsLength, with no activity
            // check.
            for (int i = 0; i < supportsLength; i++)
            {
                combine[i + 1].mesh = woodenList[i].GetComponentInChildren<MeshFilter>().mesh;
                combine[i + 1].transform = woodenList[i].GetComponentInChildren<MeshFilter>().transform.localToWorldMatrix;
            }
        }

        //Cria os componentes necessários para mesh combinada
        MeshFilter meshFilter = this.gameObject.AddComponent<MeshFilter>();
        // Both components are added rather than fetched, so this object is expected to have
        // neither before the call.
        MeshRenderer meshRenderer = this.gameObject.AddComponent<MeshRenderer>();

        //cria mesh e faz combine
        meshFilter.mesh = new Mesh();
        // With the default arguments, CombineMeshes applies each entry's transform and merges
        // everything into one submesh. Because the vertices are in world space, they line up with
        // their sources only while this object's world transform is identity; the parent
        // assignment below keeps that world transform.
        meshFilter.mesh.CombineMeshes(combine);

        //Adiciona objeto de mesh dentro do seu componente pai
        this.gameObject.transform.parent = visualComponentsObject.transform;

        //atribui o material do sistema de trilho
        meshRenderer.material = trackMesh.GetComponent<MeshRenderer>().material;
    }


}
