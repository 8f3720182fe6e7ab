/*
 * Tracks health for an object, fed by two damage paths. DamageBody bit damage reaches
 * ReceiveTalvebexDamage through a subscription made in Start. ReceiveDamage takes
 * amount-and-origin damage. On either path, health at or below zero sets _hasDetonated and raises
 * Detonate. Initialize may be called before Awake, and Awake then skips it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using CyreNor;

[System.Serializable]
public class IncomingDamageInformation {

    public float Amount;
    public Vector3 Origin;
    public GameObject Dealer;
    
    public IncomingDamageInformation(float amount, Vector3 origin, GameObject dealer) {
        Amount = amount;
        Origin = origin;
        Dealer = dealer;
    }
}

public class HasHealth : MonoBehaviour {

    public float StartingHealth = 100f;
    public float CurrentHealth
    {
        get { return _currentHealth; }
    }

    public float CurrentHealthPercent
    {
        // For example, 25 health out of 100 gives 0.25.
        get => _currentHealth / StartingHealth;
    }
    
    public float ReviewHealth { get; protected set; }
    public void SetReviewHealth(float value) => this.ReviewHealth = value;
    /// <summary>
    /// ReviewHealth is a separate value set from outside, and its percentage is taken against
    /// StartingHealth.
    /// </summary>
    public float ReviewHealthPercentage => this.ReviewHealth / this.StartingHealth;

    private List<float> healthAtFrame = new List<float>();
    
    protected DamageBody _damageBody;
    
    [SerializeField] private float _currentHealth;

    public bool _hasDetonated { get; protected set; }

    public event Action<HasHealth, IncomingDamageInformation> HealthChange;
    public event Action<HasHealth, DamageInfo> Detonate;

    public Aircraft _aircraft { get; protected set; }

    private bool _hasInitialized;
    
    private void Awake()
    {
        // This guard stops Awake from resetting health that an earlier Initialize call already
        // set.
        if (!_hasInitialized)
        {
            Initialize();
        }
    }

    public void Initialize()
    {
        _currentHealth = StartingHealth;
        _hasDetonated = false;
        
        this._aircraft = this.GetComponent<Aircraft>();

        _hasInitialized = true;
    }

    void Start () {
		_damageBody = GetComponentInChildren<DamageBody>();
        if (_damageBody != null)
        {
            // Removing the handler before adding it leaves exactly one subscription, even if it
            // was already attached.
            _damageBody.BitDamagedEvent -= ReceiveTalvebexDamage;
            _damageBody.BitDamagedEvent += ReceiveTalvebexDamage;
        }
    }

    public bool IsAliveInSimTime()
    {
        return (!this._hasDetonated);
    }
    
    public void ReceiveTalvebexDamage(DamageInfo eventInfo)
    {
		_currentHealth -= eventInfo.DamagePoints;

        // Nothing checks _hasDetonated here, so every hit that leaves health at or below zero
        // raises Detonate again. For example, at 10 health, two 50-point hits raise it twice.
        if (_currentHealth <= 0) {
            Debug.LogWarning("AIRCRAFT DESTROYED");
            _hasDetonated = true;
            if (Detonate != null) {
                Detonate(this, eventInfo);
            }
        }
        
        // The aircraft handles the damage type after any detonation, whether or not the plane
        // survived.
        _aircraft.HandleDamageType(eventInfo);
    }

    /// <summary>
    /// Receiver of the "ReceiveDamage" message that damaging particles broadcast. It has no part
    /// information, so Detonate gets only the amount and origin.
    /// </summary>
    public void ReceiveDamage(IncomingDamageInformation info)
    {
        _currentHealth -= info.Amount;
        // HealthChange is raised only on this path, and it fires before the zero check.
        HealthChange?.Invoke(this, info);

        if (_currentHealth <= 0) {
            Debug.LogWarning("AIRCRAFT DESTROYED");
            _hasDetonated = true;
            Detonate?.Invoke(this, new DamageInfo { DamagePoints = info.Amount, Position = info.Origin });
        }
    }

    /// <summary>
    /// Raises neither HealthChange nor Detonate; it only zeroes health and marks the object
    /// detonated.
    /// </summary>
    public void KillViaCollision(){
        _currentHealth = 0;
        _hasDetonated = true;
    }
}
