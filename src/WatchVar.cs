/*
 * Named watch values register themselves with SVDebugConsole when constructed, and are then read
 * back through GetValue as boxed objects. Each subclass holds one int, float or bool that callers
 * update through Value.
 */
using UnityEngine;

public abstract class WatchVar {
    string _name = "Default WatchVar";

    public WatchVar(string name) {
        _name = name;
        // Registration happens only here, with the constructor's name; setting Name later does not
        // register again.
        SVDebugConsole.RegisterWatchVar(_name, this);
    }

    public abstract object GetValue();

    public string Name {
        get {
            return _name;
        }
        set {
            _name = value;
        }
    }
}

public class WatchInt : WatchVar {
    int _value = 0;
    public WatchInt(string name) : base(name) {
    }

    public override object GetValue() {
        // Each call boxes the current value, so reads see any updates made through Value after
        // registration.
        return _value;
    }

    public int Value {
        get {
            return _value;
        }
        set {
            _value = value;
        }
    }
}

public class WatchFloat : WatchVar {
    float _value = 0.0f;
    public WatchFloat(string name) : base(name) {
    }

    public override object GetValue() {
        return _value;
    }

    public float Value {
        get {
            return _value;
        }
        set {
            _value = value;
        }
    }
}

public class WatchBool : WatchVar { 
    bool _value = false;
    public WatchBool(string name) : base(name) {
    }
    
    public override object GetValue(){
        return _value;
    }

    public bool Value {
        get {
            return _value;
        }
        set {
            _value = value;
        }
    }
}
