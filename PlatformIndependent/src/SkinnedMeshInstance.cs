using UnityEngine;


/// <summary>
///     Manages the prototype that the object has been cast from, which optimizes the mesh to be cheaper than the original source artwork
/// </summary>
[AddComponentMenu("MELRAVIK/SkinnedMeshInstance")]
public class SkinnedMeshInstance : MonoBehaviour
{
    [SerializeField]
    private SkinnedMeshPrototypeCollection.Type _type; //what kind of actor is it going to use? only used if no prototype override is set

    [SerializeField]
    private SkinnedMeshPrototypeCollection.Quality _quality; //what LOD level should ue assigned? only used if no prototype override is set

    [SerializeField]
    private SkinnedMeshPrototypeCollection.Group _group; //if LOD is assigned or randomly arranged. only used if no prototype override is set

    [SerializeField]
    private SkinnedMeshPrototype[] _prototypeOverride; //if specified, this skin will be chosen for the object instead of elsewhere

    private SkinnedMeshPrototype _prototype;

    private void Start()
    {

        // An override list wins; an empty list counts as none and falls back to the collection
        // lookup by type, quality and group.
        if (_prototypeOverride != null && _prototypeOverride.Length > 0)
        {
            _prototype = _prototypeOverride[Random.Range(0, _prototypeOverride.Length)];
        }
        else
        {
            
             _prototype = SkinnedMeshPrototypeCollection.FindRandomPrototypeFor(_type, _quality, _group);
        }

        // With no prototype found, the object is turned off instead of being left without a skin.
        if (_prototype != null)
        {
            _prototype.PrepareInstance(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }
}
