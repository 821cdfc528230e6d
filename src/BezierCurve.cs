using UnityEngine;

public class BezierCurve {
	private Vector3 CP1 = Vector3.zero;
	private Vector3 CP2 = Vector3.zero;
	private Vector3 CP3 = Vector3.zero;
	private Vector3 CP4 = Vector3.zero;
	public Vector3 ControlPoint1;
	public Vector3 ControlPoint2;
	public Vector3 ControlPoint3;
	public Vector3 ControlPoint4;
	private float AX;
	private float AY;
	private float AZ;
	private float BX;
	private float BY;
	private float BZ;
	private float CX;
	private float CY;
	private float CZ;
	
	public BezierCurve(Vector3 p1, Vector3 p2, Vector3 p3, Vector3 p4) {
		ControlPoint1 = p1;
		ControlPoint2 = p2;
		ControlPoint3 = p3;
		ControlPoint4 = p4;
		CheckForChanges();
	}
	
	public void CheckForChanges() {
		if (CP1 != ControlPoint1 || CP2 != ControlPoint2 || CP3 != ControlPoint3 || CP4 != ControlPoint4) {
			Recalculate();
		}
	}
	
	private void Recalculate() {
		CP1 = ControlPoint1;
		CP2 = ControlPoint2;
		CP3 = ControlPoint3;
		CP4 = ControlPoint4;
		CX = 3*(CP1.x+CP2.x-CP1.x);
		BX = 3*(CP4.x+CP3.x-(CP1.x+CP2.x))-CX;
		AX = (CP4.x-CP1.x)-CX-BX;
		CY = 3*(CP1.y+CP2.y-CP1.y);
		BY = 3*(CP4.y+CP3.y-(CP1.y+CP2.y))-CY;
		AY = (CP4.y-CP1.y)-CY-BY;
		CZ = 3*(CP1.z+CP2.z-CP1.z);
		BZ = 3*(CP4.z+CP3.z-(CP1.z+CP2.z))-CZ;
		AZ = (CP4.z-CP1.z)-CZ-BZ;
	}
	
	public Vector3 Evaluate(float t) {
		CheckForChanges();
		float tt = t*t;
		float ttt = t*t*t;
		
		float Qx = AX*ttt+BX*tt+CX*t+CP1.x;
		float Qy = AY*ttt+BY*tt+CY*t+CP1.y;
		float Qz = AZ*ttt+BZ*tt+CZ*t+CP1.z;
		
		return new Vector3(Qx,Qy,Qz);
	}
	
	public Vector3 MakeCurve(float time) {
		float oneMinusT = (1f - time);
		float c2 = time * time;
		float c1 = oneMinusT * oneMinusT;
		float c0 = c1 * oneMinusT;
		float c3 = c2 * time;
		
		Vector3 p = c0 * ControlPoint1;
		p += 3.0f * c1 * time * ControlPoint2;
		p += 3.0f * oneMinusT * c2 * ControlPoint3;
		p += c3 * ControlPoint4;
		
		return p;
	}
}
