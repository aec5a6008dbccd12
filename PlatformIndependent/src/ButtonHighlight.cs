/*
 * Animates rune sprites that drift inward from the edges of TargetArea to highlight a button. The
 * highlight shows under mouse-and-keyboard input, or under any input when activeOnTouchInput is
 * set. Start runs once, through Init or through Unity, and clones RunePrefab NumRunes times with a
 * random side, path and duration for each clone. Every frame, Update advances each Rune, which
 * moves, spins and fades its sprite and asks the parent's pickers for a new path when its time
 * runs out. A static input-scheme event re-applies visibility; it is subscribed in Awake and
 * removed in OnDestroy.
 */
using System.Collections.Generic;
using UnityEngine;

public class ButtonHighlight : MonoBehaviour
{
    public UISprite TargetArea;
    public UISprite Frame;
    public float TargetSpan = 0.4f;
    public int RuneWidth = 16;
    public int NumRunes = 10;
    public GameObject RunePrefab;
    public bool UpdateDepths;
    public bool StartActive;
    public bool ExpandFromCenter;
    public float MaxRuneAlpha = 1.0f;
    public bool activeOnTouchInput;

    private bool _Active = false;
    private float _Alpha = 1.0f;
    private List<Rune> Runes = new List<Rune>();
    private bool HasStarted = false;

    public enum Sides
    {
        Top,
        Right,
        Bottom,
        Left,
        NumSides
    };

    public bool Active
    {
        get
        {
            return _Active;
        }
        set
        {
            _Active = value;
            // The object is shown only when active and either the input is mouse and keyboard or
            // touch display is allowed; _Active keeps the request even while the object is hidden.
            gameObject.SetActive(_Active && (GameController.PrimaryController.CurrentInputType == GameController.InputType.MouseAndKeyboard || activeOnTouchInput));
        }
    }

    public float Alpha
    {
        get
        {
            return _Alpha;
        }
        set
        {
            _Alpha = value;
            // TargetArea's alpha is left alone until Alpha is first assigned; from then on Update
            // pushes it every frame.
            AlphaSet = true;
        }
    }

    private bool AlphaSet { get; set; }

    protected virtual void Awake()
    {
        GameController.OnPrimaryControlMethodChanged += OnControllerSchemeChanged;
    }

    protected virtual void OnDestroy()
    {
        // The event is static, so without this removal it would keep a delegate to the destroyed
        // object.
        GameController.OnPrimaryControlMethodChanged -= OnControllerSchemeChanged;
    }

    /// <summary>
    /// Lets a caller choose StartActive and build the runes before Unity's own Start; the
    /// HasStarted guard makes that later call return at once.
    /// </summary>
    public void Init(bool startActive)
    {
        StartActive = startActive;
        Start();
    }

    void Start()
    {
        if (HasStarted)
        {
            return;
        }
        HasStarted = true;

        if(RunePrefab != null)
        {
            RunePrefab.gameObject.SetActive(false);
        }

        int targetDepth = GetComponent<UISprite>().depth;

        if (UpdateDepths && Frame != null)
        {
            // The frame goes two above this object's sprite depth and the runes go one above it,
            // so the runes sit between the two.
            Frame.depth = targetDepth + 2;
        }

        if (RunePrefab != null)
        {
            for (int i = 0; i < NumRunes; ++i)
            {
                Sides side = PickRandomSide();
                UISprite sprite = CreateSprite();

                // Integer Random.Range excludes its maximum, so sprite names run from rune1 to
                // rune3.
                sprite.spriteName = string.Format("rune{0}", UnityEngine.Random.Range(1, 4));

                sprite.name = side.ToString();
                sprite.SetDimensions(RuneWidth, RuneWidth);

                if (UpdateDepths)
                {
                    sprite.depth = targetDepth + 1;
                }

                Vector3 startLocation = PickRuneStartLocation(side);
                // The duration is 2 plus a value from 1 to 2, so each rune takes 3 to 4 seconds
                // per pass.
                Rune current = new Rune(this, sprite, startLocation, PickRuneEndingLocation(side, startLocation), 2f + UnityEngine.Random.Range(1f, 2f));
                Runes.Add(current);
            }
        }

        Active = StartActive;
    }

    public void Update()
    {
        float dt = Time.deltaTime;
        foreach(Rune r in Runes)
        {
            r.Update(dt);
        }
        if(AlphaSet)
        {
            TargetArea.alpha = Alpha;
        }
    }

    UISprite CreateSprite()
    {
        GameObject spriteObj = GameObject.Instantiate(RunePrefab) as GameObject;
        spriteObj.SetActive(true);
        spriteObj.transform.parent = gameObject.transform;   
        spriteObj.transform.position = Vector3.zero;
        spriteObj.transform.localScale = Vector3.one;
        spriteObj.transform.rotation = Quaternion.identity;
        spriteObj.transform.localPosition = Vector3.zero;

        return spriteObj.GetComponent<UISprite>();
    }

    public Sides PickRandomSide()
    {
        return (Sides)(int)UnityEngine.Random.Range((int)Sides.Top, (int)Sides.NumSides);
    }

    public Vector3 PickRuneStartLocation(Sides side)
    {
        // Half the area size minus one rune keeps the rune inside the area; for example, width 200
        // and RuneWidth 16 give offsets within ±92.
        float randHorizontal = (TargetArea.width - RuneWidth) / 2f * UnityEngine.Random.Range(-1f, 1f);
        float randVertical = (TargetArea.height - RuneWidth) / 2f * UnityEngine.Random.Range(-1f, 1f);
        switch(side)
        {
            case Sides.Top:
                return new Vector3(randHorizontal, (TargetArea.height - RuneWidth) / 2f);
            case Sides.Bottom:
                return new Vector3(randHorizontal, -(TargetArea.height - RuneWidth) / 2f);
            case Sides.Left:
                return new Vector3((TargetArea.width - RuneWidth) / 2f, randVertical);
            case Sides.Right:
                return new Vector3(-(TargetArea.width - RuneWidth) / 2f, randVertical);
        }
        return Vector3.zero;
    }

    public Vector3 PickRuneEndingLocation(Sides side, Vector3 startPosition)
    {
        if(ExpandFromCenter)
        {
            // Scaling by TargetSpan pulls the point toward the center along the same line; with
            // 0.4, the point (92, 30) ends at (36.8, 12).
            return startPosition * TargetSpan;
        }
        Vector3 ret = Vector3.zero;
        // Otherwise a fresh random point on the same side is chosen and scaled the same way.
        ret = PickRuneStartLocation(side);
        ret *= TargetSpan;
        return ret;
    }

    void OnControllerSchemeChanged(GameController.InputType newInputType)
    {
        Active = Active;
    }

    public class Rune
    {
        public UISprite Sprite;
        public Vector3 StartPosition;
        public Vector3 EndPosition;
        public float Rotation;
        public float Duration;
        public float Elapsed;
        private ButtonHighlight Parent;

        public Rune(ButtonHighlight parent, UISprite sprite, Vector3 startPosition, Vector3 endPosition, float duration)
        {
            Parent = parent;
            Sprite = sprite;
            StartPosition = startPosition;
            EndPosition = endPosition;
            Duration = duration;
            // One full turn over the duration, in a randomly chosen direction.
            Rotation = (UnityEngine.Random.value > 0.5f ? -1f : 1f) * 360f;
            Elapsed = 0;
            // Starting at a random point in the cycle staggers the runes so they don't move in
            // step.
            Update(UnityEngine.Random.Range(0f, Duration));
        }

        public void Update(float dt)
        {
            Elapsed += dt;
            // Time left over past Duration is dropped; the rune restarts at the beginning of a
            // freshly picked path.
            if (Elapsed >= Duration)
            {
                Elapsed = 0f;
                Sides side = Parent.PickRandomSide();
                StartPosition = Parent.PickRuneStartLocation(side);
                EndPosition = Parent.PickRuneEndingLocation(side, StartPosition);
            }
            float ct = Elapsed / Duration;

            Sprite.transform.localPosition = new Vector3(StartPosition.x + (EndPosition.x - StartPosition.x) * ct, StartPosition.y + (EndPosition.y - StartPosition.y) * ct);
            Sprite.transform.localEulerAngles = new Vector3(0, 0, Rotation * ct);

            // Alpha ramps up over the first quarter and down over the last quarter, and in between
            // it keeps its last value; with Duration 4, it nears MaxRuneAlpha at 1s and starts
            // falling after 3s.
            if (Elapsed < Duration * 0.25f)
            {
                float per = Elapsed / (Duration * 0.25f);
                Sprite.alpha = per * Parent.MaxRuneAlpha;
            }
            else if (Elapsed > Duration * 0.75f)
            {
                float per = 1f - (Elapsed - Duration * 0.75f) / (Duration * 0.25f);
                Sprite.alpha = per * Parent.MaxRuneAlpha;
            }
        }
    }
}
