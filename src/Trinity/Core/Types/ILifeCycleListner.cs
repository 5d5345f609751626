namespace Trinity.Core.Types {
    /// <summary>
    /// Something the Trinity platform keeps told of the app's life cycle (added and removed on the
    /// platform).
    /// </summary>
    public interface ILifeCycleListner {
    }
}
