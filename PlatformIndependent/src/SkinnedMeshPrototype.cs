using System.Collections.Generic;
using UnityEngine;

/// <summary>
///     This behavior optimizes and allows for sharing of the contained mesh object without breaking the skinning binding.  Basically, it bakes the mesh, and then skins it to the animation skeleton that has been exported with it. It's important to note you will want to drop the animation down to 24fps for this to work.
/// </summary>
[AddComponentMenu("MELRAVIK/SkinnedMeshPrototype")]
public class SkinnedMeshPrototype : MonoBehaviour
{
    private List<SubSkin> Meshes;

    private void Awake()
    {
        //this component gets pulled in with the animation, this will force the animation to be stateless for optimization and let us control the state from
        //elsewhere
        var animation = GetComponent<Animation>();
        if (animation)
        {
            // Always animating keeps the prototype's pose moving even when its own renderers are
            // hidden or off screen.
            animation.cullingType = AnimationCullingType.AlwaysAnimate;
        }

        Meshes = new List<SubSkin>();

        //find all the skinned meshes in this actor, usually there is only one, but sometimes there are more that are linked with the animation
        foreach (var mesh in GetComponentsInChildren<SkinnedMeshRenderer>())
        {
            // Updating off screen keeps the baked shape current for copies seen when the prototype
            // itself is not.
            mesh.updateWhenOffscreen = true;
            Meshes.Add(new SubSkin(mesh));
        }
    }

    // Update is called once per frame
    private void Update()
    {
        //bake each mesh, this is somewhat costly especially with multiple instances and may need strategic use. bake mesh
        //is better performance than not baking the mesh for lots of objects, but even better to not parent them and put them into
        //managed mesh buckets. That way you could have one update only update 1 mesh a frame, round robin then re-skin all the child
        //below objects. Or farm a skinning system with job threads.
        foreach (var mesh in Meshes)
        {
            // Each baked mesh is shared by every copy, so one bake per frame moves them all.
            mesh.Update();
        }
    }

    public void PrepareInstance(GameObject inst)
    {
        foreach (var mesh in Meshes)
        {
            //instantiate the skin so it doesn't get moved along with the animation & mesh. The animation & prototype object are probably hidden
            //by disabling their renderer so that they are not visible.
            var skin = new GameObject("_skin_inst");
            var filter = skin.AddComponent<MeshFilter>();
            // The copy takes the shared baked mesh, not a clone, so it follows the prototype's
            // animation.
            filter.mesh = mesh.BakedMesh;
            var ren = skin.AddComponent<MeshRenderer>();

            if (mesh.Skin.materials != null)
            {
                var materials = new Material[mesh.Skin.materials.Length];

                //clone material properties, but do not share the actual mesh between entities
                for (int i = 0; i < materials.Length; i++)
                {
                    materials[i] = new Material(mesh.Skin.materials[i]);
                }

                ren.materials = materials;
            }

            //clone the material
            ren.material = new Material(mesh.Skin.material);
            ren.lightProbeUsage = mesh.Skin.lightProbeUsage;

            //make it a child and reset its local transform so it shows up in the proper position
            skin.transform.parent = inst.transform;
            skin.transform.localPosition = Vector3.zero;
            skin.transform.localEulerAngles = Vector3.zero;
        }
    }

    #region Nested type: SubSkin

    private struct SubSkin
    {
        public SkinnedMeshRenderer Skin;
        public Mesh BakedMesh;

        public SubSkin(SkinnedMeshRenderer source)
        {
            Skin = source;
            // The mesh stays empty until the first bake in Update, so copies made before that show
            // nothing.
            BakedMesh = new Mesh();
        }

        public void Update()
        {            
            Skin.BakeMesh(BakedMesh);
        }
    }

    #endregion
}
