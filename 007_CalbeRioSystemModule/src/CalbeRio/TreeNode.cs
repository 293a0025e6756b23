namespace CalbeRio
{
    #region CalbeRio.TreeNode
    /// <summary>
    /// 树的节点（CustomBuildTree的参数）
    /// </summary>
    public class TreeNode
    {
    }
    #endregion
}
