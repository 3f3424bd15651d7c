/*
 * Debug helpers for meshes: logging vertex, triangle, normal and UV arrays, and assigning UVs to a
 * four-vertex quad.
 */
using System.Text;
using UnityEngine;

public class MeshUtils: MonoBehaviour
{
	private enum ElemType{ Vertices,Triangles,Normals,UVs };
	private const int MAX_DUMP=50;

	public static void Dump(Mesh mesh){
		DumpElement(ElemType.Vertices,mesh.vertices);
		DumpElement(ElemType.Triangles,mesh.triangles);
		DumpElement(ElemType.Normals,mesh.normals);
		DumpElement(ElemType.UVs,mesh.uv);
	}
	private static void DumpElement<T>(ElemType type,T[]elem){
		StringBuilder sb=new StringBuilder();
		sb.Append(type.ToString()).Append("[").Append(elem.Length).Append("] =");
		// Prints at most MAX_DUMP items but always reports the full length in brackets.
		for(int n=0;n<elem.Length&&n<MAX_DUMP;n++){ sb.Append(' ').Append(elem[n]); }
		if(elem.Length>MAX_DUMP){ sb.Append(" ..."); }
		Debug.Log(sb.ToString());
	}
	
	/// <summary>
	/// Ignores meshes without exactly four vertices; vertex 0 gets bottom-left, 1 top-right, 2
	/// bottom-right, 3 top-left.
	/// </summary>
	public static void SetQuadUV(Mesh mesh,float left,float right,float bottom,float top){
		if(mesh.vertexCount!=4){ return; }
        Vector2[]UVs=new Vector2[4];
		UVs[0]=new Vector2(left,bottom);
		UVs[1]=new Vector2(right,top);
		UVs[2]=new Vector2(right,bottom);
		UVs[3]=new Vector2(left,top);
		mesh.uv=UVs;
	}
}
