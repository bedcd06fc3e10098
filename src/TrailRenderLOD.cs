/*
 * Once a second, starting after one second, the trail gets wider and its vertices spread further
 * apart as the main camera moves away. At 100 units these become 2.5 and 3.
 */
using UnityEngine;

public class TrailRenderLOD : MonoBehaviour
{
    TrailRenderer tr;
    Transform tf;
    Camera cam;

    void Start()
    {
        cam = Camera.main;
        tf = transform;
        tr = GetComponent<TrailRenderer>();

        InvokeRepeating("slowUpdate", 1, 1);
    }

    void slowUpdate()
    {
        var dist = Vector3.Distance(tf.position, cam.transform.position);
        tr.minVertexDistance = 2 + dist * 0.01f;
        tr.widthMultiplier = 2 + dist * 0.005f;
    }
}
