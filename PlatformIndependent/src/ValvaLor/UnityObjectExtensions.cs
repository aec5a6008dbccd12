using System;
using UnityEngine;

namespace ValvaLor {
  public static class UnityObjectExtensions
  {
    //instantiate that accepts transform for position and rotation
    public static UnityEngine.Object Instantiate(this UnityEngine.Object _this,UnityEngine.Object obj, Transform xf)
    {
      return UnityEngine.Object.Instantiate(obj,xf.position, xf.rotation);
    }


  }
}
