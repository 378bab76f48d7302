/// <summary>
/// Supplies a UITableView's sections, rows, row sizes and cells.
/// </summary>
public interface ITableViewDelegate {

	int numberOfSections( UITableView tableView );

	int numberOfRowsInSection( UITableView tableView, int section );

	float heightOrWidthForRow( UITableView tableView, int section, int row );

	UITableViewCell createCell( UITableView tableView, int section, int row );
}
