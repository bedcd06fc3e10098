using UnityEngine;using System.Collections;using System.Collections.Generic;namespace Zalritor { public class LookUp : MonoBehaviour { void Awake() { if (Game.s.planet) { transform.LookAt(Game.s.planet.getUpDir(transform.position)); }else 
        transform.LookAt(transform.position + Vector3.down);
    } } }
