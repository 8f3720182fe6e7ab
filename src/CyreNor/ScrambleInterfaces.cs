/*
 * Contracts for pluggable parts: a fluid-effect renderer set from FluidFxState values, a pool
 * definition bound by its generic constraint to a schema that supplies a visual prefab, and an
 * internal hide toggle for UI.
 */
using UnityEngine;

namespace CyreNor
{
    public interface FluidFxRendererProvider
    {
        void Initialize();
        void SetState(FluidFxState visibleState, FluidFxState initialState);
        void Hide();
    }

    /// <summary>
    /// The constraint lets pool code call GetVisualPrefab on a GetSchema result without casting.
    /// </summary>
    public interface IPoolObjDefConstraints<PoolObjSchema> where PoolObjSchema : IPoolObjSchemaConstraints
    {
        int ID { get; }
        PoolObjSchema GetSchema();
    }

    public interface IPoolObjSchemaConstraints
    {
        GameObject GetVisualPrefab();
    }

    internal interface UI_Iface
    {
        void SetHideMe(bool hideMe);
        bool _hiding { get; }
    }
}
