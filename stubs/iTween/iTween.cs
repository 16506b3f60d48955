// Stand-in for iTween: tweens run by an iTween component on the animated object, stepped by the engine's frames.
using System;
using System.Collections;
using UnityEngine;

// Each call adds one iTween component to the target. After "delay" seconds it takes its start values and runs
// for "time" seconds (default 1) with "easetype" ("linear", "easeInCirc", default easeOutExpo); punch and shake
// end back where they began. ValueTo sends "onupdate" with the current color each frame. At the end the
// component removes itself and sends "oncomplete" with "oncompleteparams" to "oncompletetarget" (default: the
// animated object). A tween that begins stops a running tween of the same kind on the object.
public class iTween : MonoBehaviour
{
    public bool isRunning;

    string kind;
    Hashtable args;
    float delay, time, elapsed;
    bool stopped;
    Vector3 from;
    Vector3[] path;

    public static Hashtable Hash(params object[] args)
    {
        var table = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) table[args[i]] = args[i + 1];
        return table;
    }

    // Nothing has to be prepared ahead of a first tween here.
    public static void Init(GameObject target)
    {
    }

    public static void PunchScale(GameObject target, Hashtable args) { Launch(target, "punchscale", args); }
    public static void PunchScale(GameObject target, Vector3 amount, float time) { Launch(target, "punchscale", Hash("amount", amount, "time", time)); }
    public static void PunchPosition(GameObject target, Hashtable args) { Launch(target, "punchposition", args); }
    public static void ShakePosition(GameObject target, Vector3 amount, float time) { Launch(target, "shakeposition", Hash("amount", amount, "time", time)); }
    public static void MoveTo(GameObject target, Hashtable args) { Launch(target, "moveto", args); }
    public static void MoveAdd(GameObject target, Hashtable args) { Launch(target, "moveadd", args); }
    public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, "scaleto", args); }
    public static void ValueTo(GameObject target, Hashtable args) { Launch(target, "valueto", args); }

    // Stops every tween on the object without completing it; a punch or shake goes back to its start.
    public static void Stop(GameObject target)
    {
        foreach (var tween in target.GetComponents<iTween>()) tween.Halt();
    }

    static void Launch(GameObject target, string kind, Hashtable args)
    {
        var tween = target.AddComponent<iTween>();
        tween.kind = kind;
        tween.args = args;
        tween.delay = Number(args, "delay", 0f);
        tween.time = Number(args, "time", 1f);
    }

    static float Number(Hashtable args, string key, float fallback)
    {
        return args[key] == null ? fallback : Convert.ToSingle(args[key]);
    }

    // "amount" as a Vector3, else the "x", "y", "z" given.
    Vector3 Amount()
    {
        if (args["amount"] is Vector3 amount) return amount;
        return new Vector3(Number(args, "x", 0f), Number(args, "y", 0f), Number(args, "z", 0f));
    }

    void Halt()
    {
        if (stopped) return;
        stopped = true;
        if (isRunning && kind == "punchscale") transform.localScale = from;
        if (isRunning && (kind == "punchposition" || kind == "shakeposition")) transform.position = from;
        isRunning = false;
        Destroy(this);
    }

    void Begin()
    {
        foreach (var other in GetComponents<iTween>())
        {
            if (other != this && other.isRunning && other.kind == kind) other.Halt();
        }
        isRunning = true;
        from = kind == "punchscale" || kind == "scaleto" ? transform.localScale : transform.position;
        if (kind == "moveto")
        {
            var points = (Vector3[])args["path"];
            path = new Vector3[points.Length + 1];
            path[0] = from;
            points.CopyTo(path, 1);
        }
    }

    void Update()
    {
        if (stopped) return;
        if (args == null)
        {
            // A copy made by Instantiate while a tween ran: the tween itself is not copied.
            Destroy(this);
            return;
        }
        elapsed += Time.deltaTime;
        if (elapsed < delay) return;
        if (!isRunning) Begin();
        float p = time > 0f ? Mathf.Clamp01((elapsed - delay) / time) : 1f;
        Apply(p);
        if (p < 1f) return;
        stopped = true;
        isRunning = false;
        Destroy(this);
        var oncomplete = args["oncomplete"] as string;
        if (oncomplete != null)
        {
            var target = args["oncompletetarget"] as GameObject ?? gameObject;
            target.SendMessage(oncomplete, args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
        }
    }

    void Apply(float p)
    {
        float e = Ease(p);
        switch (kind)
        {
            case "punchscale":
                transform.localScale = from + Amount() * Punch(p);
                break;
            case "punchposition":
                transform.position = from + Amount() * Punch(p);
                break;
            case "shakeposition":
                var a = Amount() * (1f - p);
                transform.position = from + new Vector3(UnityEngine.Random.Range(-a.x, a.x), UnityEngine.Random.Range(-a.y, a.y), UnityEngine.Random.Range(-a.z, a.z));
                break;
            case "moveadd":
                transform.position = from + Amount() * e;
                break;
            case "moveto":
                transform.position = AlongPath(e);
                break;
            case "scaleto":
                transform.localScale = Vector3.LerpUnclamped(from, (Vector3)args["scale"], e);
                break;
            case "valueto":
                var onupdate = args["onupdate"] as string;
                if (onupdate != null) gameObject.SendMessage(onupdate, Color.Lerp((Color)args["from"], (Color)args["to"], e), SendMessageOptions.DontRequireReceiver);
                break;
        }
    }

    // Rises to the amount, swings back past the start and settles there.
    static float Punch(float p)
    {
        return p >= 1f ? 0f : Mathf.Sin(p * Mathf.PI * 4f) * (1f - p);
    }

    float Ease(float p)
    {
        switch (args["easetype"] as string)
        {
            case "linear":
                return p;
            case "easeInCirc":
                return 1f - Mathf.Sqrt(1f - p * p);
            default:
                return p >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * p);
        }
    }

    // The point at fraction t of the path's length.
    Vector3 AlongPath(float t)
    {
        float total = 0f;
        for (int i = 1; i < path.Length; i++) total += Vector3.Distance(path[i - 1], path[i]);
        float left = Mathf.Clamp01(t) * total;
        for (int i = 1; i < path.Length; i++)
        {
            float d = Vector3.Distance(path[i - 1], path[i]);
            if (left <= d && d > 0f) return Vector3.Lerp(path[i - 1], path[i], left / d);
            left -= d;
        }
        return path[path.Length - 1];
    }
}
