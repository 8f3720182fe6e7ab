/*
 * A serializable currency balance with a per-step income. Spend and Add change the balance
 * directly, and SimulateTimeStep adds one step's income on each call. Nothing here copies
 * StartingCurrency into the balance.
 */
using UnityEngine;


namespace CyreNor
{
    [System.Serializable]
    public class CampaignCurrencyEconomy
    {
        public string CurrencyName;
        [SerializeField] private float _totalCurrency;
        [SerializeField] private float _incomePerTimeStep;
        [SerializeField] private float _startingCurrency;

        public float TotalCurrency
        {
            get { return _totalCurrency; }
        }

        public float StartingCurrency
        {
            get { return _startingCurrency; }
            set { _startingCurrency = value;}
        }

        public float IncomePerTimeStep
        {
            get { return _incomePerTimeStep; }
        }
        /// <summary>
        /// There is no check against the balance. For example, spending 30 from 20 leaves -10.
        /// </summary>
        public virtual void SpendCurrency(float amount)
        {
            _totalCurrency -= amount;
        }

        public virtual void AddCurrency(float amount)
        {
            _totalCurrency += amount;
        }

        /// <summary>
        /// A negative income makes each SimulateTimeStep reduce the balance.
        /// </summary>
        public virtual void SetIncome(float newIncome)
        {
            this._incomePerTimeStep = newIncome;
        }

        /// <summary>
        /// Adds exactly one step of income on each call. For example, an income of 5 called three
        /// times adds 15.
        /// </summary>
        public void SimulateTimeStep()
        {
            _totalCurrency += _incomePerTimeStep; 
        }
    }
}
