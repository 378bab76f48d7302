using UnityEngine;

/// <summary>
/// Hears a tap on a UITableView: the cell nearest the tap and the tap's world position.
/// </summary>
public interface ITableViewCellSelectionDelegate {

	void didSelectCell( UITableView tableView, UITableViewCell cell, int section, int row, Vector2 pos );
}
