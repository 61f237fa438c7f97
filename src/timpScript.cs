/*
 * Grows a flat pie-slice mesh in the XZ plane around a unit circle, step by step over time. Awake
 * creates the mesh and gives it to the MeshFilter, StartTimer precomputes rim points, sizes the
 * buffers and repeats BuildMesh every calltime seconds, and KillIt stops that repetition.
 */
using UnityEngine;

[System.Serializable]

public class timpScript:MonoBehaviour
{
		
	
	float NumberOfSections = 360 ;
	public Vector3[] OuterPoints;
    	public Vector3 LeadingEdge;
	
	public float currentAngle;
	public float currentAngleRad;

	public int CurrentSection ;
	public float SectionSize ;
	
	public Vector3[] vertices;
	public int[] tri;
	
	public Mesh mesh;
	
	public void KillIt (){
		CancelInvoke("BuildMesh");
	}
	
	public void Awake (){
		 MeshFilter meshFilter = (MeshFilter)GetComponent(typeof(MeshFilter));
	     Mesh newMesh = new Mesh();
		 newMesh.name = "BuildMesh";
		
		 meshFilter.mesh = newMesh;
	  	 mesh = newMesh;
	
	}
	
	public void StartTimer ( float calltime ){
		currentAngle = 0;
		SectionSize = 0;
		currentAngleRad= 0;
		CurrentSection = 0;
		// Each section spans one degree, so the angle in degrees doubles as a section index.
		SectionSize = 360/NumberOfSections;
		
		OuterPoints = new Vector3[(int)NumberOfSections];
		for (int i = 0; i < NumberOfSections; i++) {
			OuterPoints[i].x = Mathf.Cos(Mathf.PI * 2 * ( i/NumberOfSections));
			OuterPoints[i].z = Mathf.Sin(Mathf.PI * 2 *( i/NumberOfSections));
	    }
	
		//if someone hit you again while you are still going you will get 2 animations at a time 
		if (IsInvoking("BuildMesh"))
			CancelInvoke("BuildMesh");
	
	  	mesh.Clear();
	  	vertices = new Vector3[(int)(NumberOfSections*3)] ; 
		tri = new int[(int)(NumberOfSections*3)]; 	  	
	  	mesh.MarkDynamic();
	  
	  	
		// Free garbage memory
		Resources.UnloadUnusedAssets ();
		
		InvokeRepeating("BuildMesh" , 0 , calltime);
	
	}

	public void BuildMesh () {
	
		// count the number of sectors being used for timps
		currentAngle += 2;
		// The angle grows two degrees per call, so a full circle takes 180 calls and then holds at
		// 360.
		if (currentAngle < 0 )
			currentAngle = 0 ;
		if (currentAngle > 360)
			currentAngle = 360 ;
		CurrentSection = (int)Mathf.Clamp(currentAngle/SectionSize , 0 ,NumberOfSections-1 );
		
		currentAngleRad = currentAngle * Mathf.Deg2Rad ;
		LeadingEdge.x = Mathf.Cos(currentAngleRad);
		LeadingEdge.z = Mathf.Sin(currentAngleRad);
				
		vertices[0] = Vector3.zero ;
		
		for (int i=1; i<= NumberOfSections; i++){
		vertices[i] = OuterPoints[i-1];
		}
		
		
		if (CurrentSection < NumberOfSections) {
		vertices[CurrentSection+1] = OuterPoints[CurrentSection];
		// At 2 degrees, for example, vertex 4 becomes the leading-edge point (cos 2°, 0, sin 2°).
		vertices[CurrentSection+2] = LeadingEdge;
		}

		mesh.vertices = vertices;
  	
 	 	int indexCount = 0;
	  	int vertIndex =0;
	
		// Each pass adds a fan triangle (0, t, t+1) from the centre to neighbouring vertices.
		for (int t = 0 ; t <= CurrentSection ; t++) {
			tri[indexCount*3] = 0;
			tri[indexCount*3+1] = vertIndex;
			vertIndex++ ;
			tri[indexCount*3+2] = vertIndex ;
			indexCount++;
			
		}
			
		
		// The first triangle, otherwise (0, 0, 1), is replaced by the slice ending at the leading
		// edge.
		tri[0] = 0;
		tri[1] = CurrentSection+1;
		tri[2] = CurrentSection+2;
		mesh.triangles = tri;
	}
	public void Main (){}
}
