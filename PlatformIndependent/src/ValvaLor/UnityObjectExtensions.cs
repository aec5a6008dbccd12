using System;
using UnityEngine;

namespace ValvaLor {
  public static class UnityObjectExtensions
  {
    //instantiate that accepts transform for position and rotation
    public static UnityEngine.Object Instantiate(this UnityEngine.Object _this,UnityEngine.Object obj, Transform xf)
    {
      var obj2 =UnityEngine.Object.Instantiate(obj,xf.position, xf.rotation);
      return obj2;
    }


  }
}
