/// <summary>
/// Hears when a UITableView starts scrolling, moves its offset and comes to rest.
/// </summary>
public interface ITableViewScrollDelegate {

	void tableViewDidStartScroll( UITableView tableView );

	void tableViewDidOffsetScroll( UITableView tableView, float offset );

	void tableViewDidEndScroll( UITableView tableView );
}
