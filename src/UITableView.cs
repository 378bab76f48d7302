/*
 * Scrolls a list of cells along one axis in a Unity scene, driven by touch callbacks and by a
 * per-frame update pass. A delegate supplies section and row counts, each row's size and the cells
 * themselves. Its createCell has to get cells through dequeReusableCellWithReuseIdentifier,
 * because the streaming code sets the position on the node that call records. Cells hang under one
 * content node, and scrolling moves only that node by a single offset. updateSectionsAndCells adds
 * at most one cell per call before or after the mapped range and, during a swipe, culls cells
 * outside a padded zone; reload requests only set flags that update later acts on.
 */
using UnityEngine;

using System;
using System.Collections.Generic;


public class UITableView : HybridInput {

	/// <summary>
	/// Cap on streaming steps in one pass; each updateSectionsAndCells call adds at most one cell,
	/// so a reload or a frame adds at most 128 cells.
	/// </summary>
	const int kIterationsNum = 128;
	const float kSwipeThreshold = 15.0f;

	public enum Allignement {
		Vertical,
		Horizontal,
	}

	public enum CellStreamingType {
		Static,
		Dynamic,
		Reusable,
	}

	[SerializeField] Allignement m_allignement;
	[SerializeField] bool m_bouncingEnabled = true;
	[SerializeField] CellStreamingType m_cellStreamingType;
	[SerializeField] bool m_isInverted;
	/// <summary>
	/// Slopes of the content and of the cells: the cross-axis coordinate is the main-axis
	/// coordinate times this value, so 0 keeps motion straight along the axis.
	/// </summary>
	[SerializeField] float m_tableViewOrientation;
	[SerializeField] float m_cellsOrientation;
	/// <summary>
	/// Extent of the mapped cells along the axis: the absolute position of the last mapped cell
	/// plus its size, so it is positive in both alignments.
	/// </summary>
	[SerializeField] float m_contentSize;
	/// <summary>
	/// Scroll distance applied to the content node. Vertical tables use positive offsets and
	/// horizontal ones negative offsets, because cells are laid out at negative y or at positive x.
	/// </summary>
	[SerializeField] float m_contentOffset;

	/// <summary>
	/// Length of the viewport along the axis, in row-size units; it sizes the culling zone, the
	/// look-ahead for appending rows and the bounce targets.
	/// </summary>
	[SerializeField] float m_tableViewVisibileSize = 1500.0f;
	[SerializeField] Vector2 m_contentOriginOffset = Vector2.zero;
	[SerializeField] float m_contentDepth = -0.1f;

	[SerializeField] UITableViewCell[] m_cellPrototypes = new UITableViewCell[0];

	/// <summary>
	/// Rest position that the bounce animations return the offset to when content is pulled past
	/// its start.
	/// </summary>
	float m_contentOffsetMin = 0f;


	/// <summary>
	/// Hard clamps applied while dragging; reaching either one also drops the swipe's momentum.
	/// They are unbounded by default.
	/// </summary>
	float m_contentOffsetMaxLimith = float.MaxValue;
	float m_contentOffsetMinLimith = float.MinValue;

	bool m_scrollEnabled = true;

	#region [SwipeParameters]
	/// <summary>
	/// Drag state along the axis in touch coordinates: the start of the current one-direction
	/// stroke, the last sample, and a direction of -1, 0 or 1.
	/// </summary>
	float m_swipeStartPos;
	bool m_swipeStarted;
	bool m_isValidSwipeThreshold;
	
	float m_currentSwipePos;
	float m_swipeForce;
	int m_swipeDirection;
	/// <summary>
	/// Remaining inertia time, counted down by TimeManager.deltaTime; it also scales the inertia
	/// speed.
	/// </summary>
	float m_swipeDeceleration;
	
	/// <summary>
	/// Bounce state: direction -1, 0 or 1, the distance to cover, and a speed factor that decays
	/// from 1.
	/// </summary>
	int m_bounceDirection;
	float m_bounceForce;
	float m_bounceDeceleration;
	#endregion

	Transform m_contentNodeTr;


	/// <summary>
	/// Creates, on first use, the child node that every cell is parented to. The setter ignores
	/// assignments.
	/// </summary>
	Transform contentNodeTr {
		get {
			if( null == m_contentNodeTr ) {

				var contentsGO = new GameObject( "utv_contents" );
				m_contentNodeTr = contentsGO.transform;

				m_contentNodeTr.parent = this.transform;
				m_contentNodeTr.localPosition = contentBasePos;
				m_contentNodeTr.localScale = Vector3.one;
			}
			return m_contentNodeTr;
		}
		set {
			// do nothing
		}
	}

	ITableViewDelegate m_tableViewDelegate;
	public ITableViewDelegate tableViewDelegate {
		get {
			// With no delegate set, a default one reporting zero sections is created, so queries
			// see an empty table.
			if( null == m_tableViewDelegate ) {
				m_tableViewDelegate = new DefaultTableViewDelegate();
			}
			return m_tableViewDelegate;
		}
		set {
			if( m_tableViewDelegate != value ) {
				m_tableViewDelegate = value;
				// An inverted table waits for __reloadDataInverted in the next update. Otherwise
				// the reload flag is set and update runs immediately, so the new data shows
				// without waiting a frame.
				if( m_isInverted ) {
					m_needsReloadDataInverted = true;
				} else {
					this.reloadData();
					this.update();
				}
			}
		}
	}

	ITableViewScrollDelegate m_tableViewScrollDelegate;
	public ITableViewScrollDelegate tableViewScrollDelegate {
		get {
			return m_tableViewScrollDelegate;
		}
		set {
			m_tableViewScrollDelegate = value;
		}
	}

	ITableViewCellSelectionDelegate m_tableViewCellSelectionDelegate;
	public ITableViewCellSelectionDelegate tableViewCellSelectionDelegate {
		get {
			return m_tableViewCellSelectionDelegate;
		}
		set {
			m_tableViewCellSelectionDelegate = value;
		}
	}

	public float tableViewVisibileSize {
		get {
			return m_tableViewVisibileSize;
		}
		set {
			m_tableViewVisibileSize = value;
		}
	}

	public Vector3 contentOriginOffset {
		get {
			return m_contentOriginOffset;
		}
		set {
			m_contentOriginOffset = value;
		}
	}

	/// <summary>
	/// Set once a drag passes the tap threshold; the bounce code clears it and sends
	/// tableViewDidEndScroll when motion stops.
	/// </summary>
	bool m_tableViewDidStartScroll;

	/// <summary>
	/// Section at index 0 and row at index 1 that an inverted reload opens at; that reload sets it
	/// back to null.
	/// </summary>
	int[] m_initialPath;
	public int[] initialPath {
		get {
			return m_initialPath;
		}
		set {
			m_initialPath = value;
		}
	}

	/// <summary>
	/// Links a cell to its section and row. position is the cell's along-axis coordinate inside the
	/// content node, and isReusable marks a culled node that can be handed out again.
	/// </summary>
	protected class CellMapingNode {
		public int section;
		public int row;
		public UITableViewCell cell;
		public bool isReusable;
		public float position;
	}
	
	/// <summary>
	/// Node filled by the latest dequeue; the streaming code sets its position right after
	/// createCell returns.
	/// </summary>
	CellMapingNode m_lastDequedCellMappingNode;
	/// <summary>
	/// Every node whose cell object is kept, mapped or idle; Reusable mode recycles idle nodes from
	/// here.
	/// </summary>
	List<CellMapingNode> m_cellMappingContainer = new List<CellMapingNode>();
	/// <summary>
	/// Nodes currently mapped to rows, in section-then-row order after each sort; index 0 is the
	/// first row shown and the last index the last row.
	/// </summary>
	List<CellMapingNode> m_dequedCellMappingContainer = new List<CellMapingNode>();


	/// <summary>
	/// Hides the templates. Clones of an inactive object start inactive, which is why dequeuing
	/// activates them.
	/// </summary>
	protected override void init() {
		base.init();

		foreach( var v in m_cellPrototypes ) {
			v.gameObject.SetActive( false );
		}
	}
	

	/// <summary>
	/// The first touchToSwipe call of a drag only records the start point.
	/// </summary>
	public override void onTouchBegan( Vector2 pos ) {
		m_isValidSwipeThreshold = false;

		if( !m_scrollEnabled ) {
			return;
		}
		this.touchToSwipe( pos );
	}
	
	public override void onTouchStay( Vector2 pos ) {}
	
	public override void onTouchMoved( Vector2 pos ) {
		if( !m_scrollEnabled ) {
			return;
		}
		this.touchToSwipe( pos );
	}
	
	public override void onTouchMovedNoFocus( Vector2 pos ) {
		if( !m_scrollEnabled ) {
			return;
		}
		this.touchToSwipe( pos );
	}

	/// <summary>
	/// Adds the final movement to the swipe force before starting inertia. A release that never
	/// crossed the threshold is handled as a tap on the nearest cell.
	/// </summary>
	public override void onTouchEnded( Vector2 pos ) {
		if( !m_scrollEnabled ) {
			return;
		}

		this.touchToSwipe( pos, true );
		this.startSwipeDeceleration();

		if( !m_isValidSwipeThreshold ) {
			this.selectCells( pos );
		} else {
			m_isValidSwipeThreshold = false;
		}
	}

	/// <summary>
	/// Picks the mapped cell whose world position is closest to the touch, by squared distance over
	/// x and y, so the touch is treated as a world-space point. Nothing happens when there is no
	/// selection delegate or no mapped cell.
	/// </summary>
	void selectCells( Vector2 pos ) {
		if( null == m_tableViewCellSelectionDelegate ) {
			return;
		}

		var dist = float.MaxValue;
		CellMapingNode node = null;
		foreach( var n in m_dequedCellMappingContainer ) {
			var d = ( pos - (Vector2)n.cell.transform.position ).sqrMagnitude;
			if( d < dist ) {
				dist = d;
				node = n;
			}
		}

		if( node != null ) {
			m_tableViewCellSelectionDelegate.didSelectCell( this, node.cell, node.section, node.row, pos );
		}
	}

	/// <summary>
	/// Starts inertia as a release does, but never selects a cell.
	/// </summary>
	public override void onTouchCancelled() {
		m_isValidSwipeThreshold = false;
		if( !m_scrollEnabled ) {
			return;
		}
		this.startSwipeDeceleration();
	}

	/// <summary>
	/// Returns a clone of the first prototype with a matching identifier. Returns null for a null
	/// or empty identifier or when nothing matches. The clone is not parented here.
	/// </summary>
	UITableViewCell newCellFromPrototypesWithReuseIdentifier( string reuseIndentifier ) {
		if( !string.IsNullOrEmpty( reuseIndentifier ) ) {
			foreach( var o in m_cellPrototypes ) {
				if( o.reuseIdentifier.Equals( reuseIndentifier ) ) {
					return GameObject.Instantiate( o ).GetComponent<UITableViewCell>();
				}
			}
		}
		return null;
	}

	/// <summary>
	/// Orders the mapped nodes by section, then by row. The first- and last-node lookups depend on
	/// this order.
	/// </summary>
	void sortDequedMappingContainer() {
		// sort by sections
		m_dequedCellMappingContainer.Sort( ( x, y ) => x.section.CompareTo( y.section ) );

		// sort by rows
		m_dequedCellMappingContainer.Sort( ( x, y ) => {
			if( x.section == y.section ) {
				return x.row.CompareTo( y.row );
			}
			return x.section.CompareTo( y.section );
		} );
	}

	//**** USED APIs
	float pixelsPerUnit {
		get {
			return 100.0f;
		}
	}

	/// <summary>
	/// Resting local position of the content node before the offset is added.
	/// </summary>
	Vector3 contentBasePos {
		get {
			return new Vector3( m_contentOriginOffset.x, m_contentOriginOffset.y, m_contentDepth );
		}
	}


	#region [QuerriesServices]
	/// <summary>
	/// Only sets a flag; update later rebuilds the table forward from its first mapped node.
	/// </summary>
	public void reloadData() {
		m_needsReloadData = true;
	}

	/// <summary>
	/// Sets a flag for an append-only pass in update. That pass adds rows after the end without
	/// destroying cells, and runs only when the table is empty or near its end.
	/// </summary>
	public void reloadDataIfMust() {
		m_needsReloadDataIfMust = true;
	}

	/// <summary>
	/// Takes the first idle pooled node with this identifier, or else clones a prototype into a new
	/// pooled node. In both cases the node is marked in use, added to the mapped list and recorded
	/// as the last dequeued node. Only a recycled cell gets reuse(). With no matching prototype, it
	/// logs an error, clears the recorded node and returns null.
	/// </summary>
	UITableViewCell __dequeReusableCellWithReuseIdentifier( string reuseIdentifier, int section, int row ) {

		var node = m_cellMappingContainer.Find( ( x ) => (x.isReusable && x.cell.reuseIdentifier.Equals( reuseIdentifier )) );
		if( null == node ) {
			var o = newCellFromPrototypesWithReuseIdentifier( reuseIdentifier );
			if( null == (UnityEngine.Object)o ) {
				Debug.LogError( "__dequeReusableCellWithReuseIdentifier() didn't find to find prototype cell for reuse identifier: " + reuseIdentifier );
				m_lastDequedCellMappingNode = null;
				return null;
			}
			
			node = new CellMapingNode();
			node.cell = o;
			m_cellMappingContainer.Add( node );
		}

		// Read before the flag is cleared, to know whether reuse() is needed.
		var wasReusable = node.isReusable;
		node.section = section;
		node.row = row;
		node.isReusable = false;
		m_dequedCellMappingContainer.Add( node );
		m_lastDequedCellMappingNode = node;

		if( null != (UnityEngine.Object)node.cell ) {
			if( wasReusable ) {
				node.cell.reuse();
			}

			node.cell.gameObject.SetActive( true );
			// Names the object after its section and row, e.g. S:2<->R:5.
			node.cell.gameObject.name = string.Format( "S:{0}<->R:{1}", section, row );
		}

		return node.cell;
	}

	/// <summary>
	/// Returns the mapped cells in section/row order, or null when none are mapped. With restrict,
	/// it returns the run from the first to the last cell inside the unpadded zone, including any
	/// outside cells between them. If no cell is inside, it returns null.
	/// </summary>
	public UITableViewCell[] visibleCells( bool restrict ) {
		if( m_dequedCellMappingContainer.Count > 0 ) {
			sortDequedMappingContainer();

			if( restrict ) {

				var firstVisibileId = -1;
				var nextToLastVisibileId = -1;
				var cId = 0;
				foreach( var node in m_dequedCellMappingContainer ) {

					if( this.isNodeInVisibileZone( node, false ) ) {
						firstVisibileId = firstVisibileId < 0 ? cId : firstVisibileId;
						// One past the last index seen in the zone, so the slice length is this
						// value minus the first index.
						nextToLastVisibileId = cId + 1;
					}
					cId++;
				}

				// is there any visible cells?
				if( firstVisibileId < nextToLastVisibileId ) {
					var restrictedCells = new UITableViewCell[nextToLastVisibileId - firstVisibileId];
					cId = firstVisibileId;
					while( cId < nextToLastVisibileId ) {
						restrictedCells[cId - firstVisibileId] = m_dequedCellMappingContainer[cId].cell;
						cId++;
					}

					return restrictedCells;
				}
			} else {
				var visibleCells = new UITableViewCell[m_dequedCellMappingContainer.Count];
				var index = -1;
				foreach( var node in m_dequedCellMappingContainer ) {
					visibleCells[++index] = node.cell;
				}

				return visibleCells;
			}
		}
		return null;
	}

	/// <summary>
	/// Delegates call this from createCell, so the node of the new cell is recorded.
	/// </summary>
	public UITableViewCell dequeReusableCellWithReuseIdentifier( string reuseIdentifier, int section, int row ) {
		return this.__dequeReusableCellWithReuseIdentifier( reuseIdentifier, section, row );
	}
	#endregion [QuerriesServices]


	#region [InteralFunctionality]
	/// <summary>
	/// Projects a point onto the scroll axis: x for horizontal tables, y otherwise.
	/// </summary>
	float touchPosToSwipePos( Vector2 pos ) {
		return m_allignement == Allignement.Horizontal ? pos.x : pos.y;
	}

	/// <summary>
	/// Applies one drag sample. Later calls compare the touch with the stroke start and restart the
	/// stroke when the direction flips or the touch returns to the start. The offset moves by the
	/// change since the last sample, scaled by pixelsPerUnit. Each such call then clamps, checks
	/// the tap threshold and streams cells with culling on.
	/// </summary>
	void touchToSwipe( Vector2 pos, bool touchEnded = false ) {
		if( !m_swipeStarted ) {
			m_swipeStartPos = m_currentSwipePos = this.touchPosToSwipePos( pos );
			m_swipeDirection = 0;
			m_swipeStarted = true;
			m_tableViewDidStartScroll = false;
		} else {
			var currentTouchPos = this.touchPosToSwipePos( pos );
			var directedDist = currentTouchPos - m_swipeStartPos;
			if( directedDist < 0 ) {
				if( 1 == m_swipeDirection ) {
					m_swipeStartPos = m_currentSwipePos = currentTouchPos;
				}
				m_swipeDirection = -1;
			}
			else if( directedDist > 0 ) {
				if( -1 == m_swipeDirection ) {
					m_swipeStartPos = m_currentSwipePos = currentTouchPos;
				}
				m_swipeDirection = 1;
			} else {
				m_swipeDirection = 0;
				m_swipeStartPos = m_currentSwipePos = currentTouchPos;
			}

			var dist = currentTouchPos - m_currentSwipePos;
			m_currentSwipePos = currentTouchPos;

			if( touchEnded ) {
				// Force is twice the latest step; on release the final step is added instead of
				// replacing it. Example: steps of 0.05 and then 0.03 on release give 0.1 + 0.06 =
				// 0.16.
				m_swipeForce += 2 * Mathf.Abs( dist );
			} else {
				m_swipeForce = 2 * Mathf.Abs( dist );
			}

			m_contentOffset += dist * this.pixelsPerUnit;

			// Hitting a hard limit pins the offset and drops both momentum and bounce.
			if( m_contentOffset < m_contentOffsetMinLimith ) {
				m_contentOffset = m_contentOffsetMinLimith;
				m_swipeForce = 0.0f;
				m_swipeDeceleration = 0.0f;
				m_bounceDirection = 0;
			} else if( m_contentOffset > m_contentOffsetMaxLimith ) {
				m_contentOffset = m_contentOffsetMaxLimith;
				m_swipeForce = 0.0f;
				m_swipeDeceleration = 0.0f;
				m_bounceDirection = 0;
			} 
			
			// kSwipeThreshold is scaled by 0.01 into world units. For example, 15 gives a movement
			// of 0.15. Until the drag in its current direction exceeds it, a release counts as a tap.
			if( !m_isValidSwipeThreshold && Mathf.Abs( currentTouchPos - m_swipeStartPos ) > kSwipeThreshold * 0.01f ) {
				m_isValidSwipeThreshold = true;
				if( !m_tableViewDidStartScroll ) {
					m_tableViewDidStartScroll = true;
					if( null != m_tableViewScrollDelegate ) {
						m_tableViewScrollDelegate.tableViewDidStartScroll( this );
					}
				}
			}
		
			// With bouncing off, the offset is clamped at once instead of animating back.
			this.lockVerticalBounce();
			this.lockHorizontalBounce();
			this.updateContentPosition();
			this.updateSectionsAndCells( null, true );
		}
	}

	/// <summary>
	/// Ends the drag. Inertia starts at 0.75 only when the last sample had a direction.
	/// </summary>
	void startSwipeDeceleration() {
		m_swipeStarted = false;
		if( m_swipeDirection != 0 ) {
			m_swipeDeceleration = 0.75f;
		} else {
			m_swipeDeceleration = 0.0f;
		}
	}

	/// <summary>
	/// Takes the absolute on-axis coordinate of the cell after the content offset. The cell is
	/// accepted when that value plus the row size fits within the threshold. The threshold is the
	/// visible size without padding; with padding it is twice that (vertical) or four times that
	/// (horizontal). Example: vertical table, view 1500, cell at -2000, content at 500, size 200.
	/// Then 1500 + 200 = 1700 is at most 3000, so the cell is inside.
	/// </summary>
	bool isNodeInVisibileZone( CellMapingNode node, bool allowPadding = true ) {
		float dp = Mathf.Abs( node.position + this.touchPosToSwipePos(contentNodeTr.localPosition) );
		var height = tableViewDelegate.heightOrWidthForRow( this, node.section, node.row );
		var treashold = allowPadding ? (( m_allignement == Allignement.Vertical ) ? 2.0f : 4.0f) * m_tableViewVisibileSize : m_tableViewVisibileSize;

		// node first
		if( dp + height > treashold ) {
			return false;
		}

		// node last
		if( -dp - height < -treashold ) {
			return false;
		}

		return true;
	}

	CellMapingNode firstVisibileMappedCellNode {
		get {
			return m_dequedCellMappingContainer.Count > 0 ? m_dequedCellMappingContainer[0] : null;
		}
		set {
			// it has to be computed
		}
	}

	/// <summary>
	/// Returns the first mapped node when it lies in the padded zone, which is when a row may be
	/// added before it.
	/// </summary>
	CellMapingNode imOnFirstVisibleNode() {
		var node = this.firstVisibileMappedCellNode;
		if( null == node ) {
			return null;
		}

		return isNodeInVisibileZone( node, true ) ? node : null;
	}

	CellMapingNode lastVisibileMappedCellNode {
		get {
			return m_dequedCellMappingContainer.Count > 0 ? m_dequedCellMappingContainer[m_dequedCellMappingContainer.Count - 1] : null;
		}
		set {
			// it has to be computed
		}
	}

	/// <summary>
	/// Returns the last mapped node when size minus offset is within twice the view size. Example:
	/// size 5000, offset 2500 and view 1500 give 2500, which is at most 3000, so a row is appended.
	/// </summary>
	CellMapingNode imOnLastVisibleNode() {
		var node = this.lastVisibileMappedCellNode;
		if( null == node ) {
			return null;
		}

		var offset = m_contentSize - m_contentOffset;
		var h = 2 * m_tableViewVisibileSize;
		return ( offset <= h ) ? node : null;
	}

	void updateContentPosition() {
		this.contentNodeTr.transform.localPosition = this.computeContentPosition();
	}

	/// <summary>
	/// Places a cell at a main-axis coordinate, with the cross-axis coordinate on the cells' slope,
	/// at a fixed depth of -0.1.
	/// </summary>
	Vector3 posToPositionForCell( float pos ) {
		return m_allignement == Allignement.Horizontal ? new Vector3( pos, pos * m_cellsOrientation, -0.1f ) : new Vector3( pos * m_cellsOrientation, pos, -0.1f );
	}

	/// <summary>
	/// On the axis, the position is base plus offset; the cross-axis coordinate is that value times
	/// the table slope. Example: vertical, base y 0, offset 200, slope 0.5 give (100, 200). Each
	/// call also reports base minus offset to the scroll delegate, so every position refresh
	/// notifies it.
	/// </summary>
	Vector3 computeContentPosition() {
		var positionsOffset = contentBasePos;
		if( m_allignement == Allignement.Horizontal ) {
			positionsOffset.x += m_contentOffset;
			positionsOffset.y = positionsOffset.x * m_tableViewOrientation;
		} else {
			positionsOffset.y += m_contentOffset;
			positionsOffset.x = positionsOffset.y * m_tableViewOrientation;
		}

		if( null != m_tableViewScrollDelegate ) {
			m_tableViewScrollDelegate.tableViewDidOffsetScroll( this, (m_allignement == Allignement.Horizontal) ? contentBasePos.x - m_contentOffset : contentBasePos.y - m_contentOffset );
		}

		return positionsOffset;
	}

	public bool scroolEnabled {
		get {
			return m_scrollEnabled;
		}
		set {
			m_scrollEnabled = value;
		}
	}

	public float tableViewOrientation {
		get {
			return m_tableViewOrientation;
		}
		set {
			m_tableViewOrientation = value;
		}
	}

	public float cellsOrientation {
		get {
			return m_cellsOrientation;
		}
		set {
			m_cellsOrientation = value;
		}
	}

	public float contentOffsetMin {
		get {
			return m_contentOffsetMin;
		}
		set {
			m_contentOffsetMin = value;
		}
	}
	
	public float contentOffsetMinLimith {
		get {
			return m_contentOffsetMinLimith;
		}
		set {
			m_contentOffsetMinLimith = value;
		}
	}
	
	public float contentOffsetMaxLimith {
		get {
			return m_contentOffsetMaxLimith;
		}
		set {
			m_contentOffsetMaxLimith = value;
		}
	}

	public float contentOffset {
		get {
			return m_contentOffset;
		}
		set {
			// readonly
		}
	}

	/// <summary>
	/// Refuses a section and row that are already mapped, so a row never gets two cells.
	/// </summary>
	bool canCreateCell( int section, int row ) {
		foreach( var node in m_dequedCellMappingContainer ) {
			if( node.section == section && node.row == row ) {
				return false;
			}
		}
		return true;
	}

	/* this function should be called whenever scrolling has positively frustated the cells useful range.
	 * If that happened then the provided start node must be valid, i.e. part of the last deqeued set
	 * */
	bool updateSectionsAndCells( CellMapingNode startNode = null, bool enableSync = true ) {
		var atLeastOneCellWasRemoved = false;
		if( enableSync && m_swipeDirection != 0 && CellStreamingType.Static != m_cellStreamingType ) {
			
			// synchronization of deqed nodes & visible zone ( invisible nodes will be removed )
			var countLeft = m_dequedCellMappingContainer.Count;
			// Removes in place; the index only advances when the node stays.
			var index = 0;
			while( index < countLeft ) {
				var node = m_dequedCellMappingContainer[index];
				if( !this.isNodeInVisibileZone( node, true ) ) {
					node.isReusable = true;
					if( null != node.cell ) {
						node.cell.gameObject.SetActive( false );
						if( CellStreamingType.Dynamic == m_cellStreamingType ) {
							GameObject.Destroy( node.cell.gameObject );
						}
					}
					m_dequedCellMappingContainer.RemoveAt( index );
					if( CellStreamingType.Dynamic == m_cellStreamingType ) {
						m_cellMappingContainer.Remove( node );
					}
					--countLeft;
				} else {
					++index;
				}
			}
		}


		if( 1 == m_swipeDirection || 1 == m_bounceDirection ) {

			// startNode lets a reload continue after its kept node when the end test fails.
			CellMapingNode imOnLastVisibleNode = this.imOnLastVisibleNode();
			if( null == imOnLastVisibleNode && null != startNode ) {
				imOnLastVisibleNode = startNode;
			}

			// An empty table starts from section 0, row 0.
			if( null != imOnLastVisibleNode || m_dequedCellMappingContainer.Count <= 0) {

				// New rows go just past the content end. Example: last cell at -1800 with size 200
				// gives a size of 2000, so the new vertical cell goes at -2000.
				var startPos = (m_allignement == Allignement.Vertical) ? -m_contentSize : m_contentSize;
				var nextCellSection =  null != imOnLastVisibleNode ? imOnLastVisibleNode.section : 0;
				var nextCellRow = null != imOnLastVisibleNode ? imOnLastVisibleNode.row + 1 : 0;

				// Past a section's last row, moves on to the next non-empty section.
				if( nextCellRow >= tableViewDelegate.numberOfRowsInSection( this, nextCellSection ) ) {
					nextCellRow = 0;
					++nextCellSection;
					while( 0 == tableViewDelegate.numberOfRowsInSection( this, nextCellSection ) && nextCellSection < tableViewDelegate.numberOfSections( this ) - 1 ) {
						++nextCellSection;
					}

					// view is corrupted, it ends with section that has 0 rows
					if( 0 == tableViewDelegate.numberOfRowsInSection( this, nextCellSection ) ) {
						goto forceSorting;
					}
				}

				if( nextCellSection < tableViewDelegate.numberOfSections( this ) && nextCellRow < m_tableViewDelegate.numberOfRowsInSection( this, nextCellSection ) ) {
					
					atLeastOneCellWasRemoved = true;
					if( canCreateCell( nextCellSection, nextCellRow ) ) {

						var newCell = tableViewDelegate.createCell( this, nextCellSection, nextCellRow );
						newCell.transform.parent = contentNodeTr;
						newCell.transform.localPosition = posToPositionForCell( startPos );
						newCell.transform.localScale = Vector3.one;
						
						newCell.prepareForInit();
						// Stores the position on the node recorded by the dequeue inside
						// createCell.
						m_lastDequedCellMappingNode.position = startPos;
					}
				}

			}
		} else if( -1 == m_swipeDirection || -1 == m_bounceDirection ) {

			CellMapingNode imOnFirstVisibleNode = this.imOnFirstVisibleNode();
			// Does nothing when no first node is in the zone, or when it is already section 0, row
			// 0.
			if( null != imOnFirstVisibleNode && !(0 == imOnFirstVisibleNode.section && imOnFirstVisibleNode.row <= 0 ) ) {

				var startPos = imOnFirstVisibleNode.position;
				var prevCellSection = imOnFirstVisibleNode.section;
				var prevCellRow = imOnFirstVisibleNode.row - 1;

				// Before row 0, steps back to the last row of the nearest earlier non-empty
				// section.
				if( prevCellRow < 0 ) {
					--prevCellSection;
					if( prevCellSection < 0 ) {
						goto forceSorting;
					}
					while( 0 == m_tableViewDelegate.numberOfRowsInSection( this, prevCellSection ) && prevCellSection > 0 ) {
						--prevCellSection;
					}

					// second check for the safety of next step
					if( 0 == m_tableViewDelegate.numberOfRowsInSection( this, prevCellSection ) ) {
						goto forceSorting;
					}

					prevCellRow = tableViewDelegate.numberOfRowsInSection( this, prevCellSection ) - 1;
				}

				if( prevCellRow >= 0 ) {

					atLeastOneCellWasRemoved = true;
					if( canCreateCell( prevCellSection, prevCellRow ) ) {
						
						// The previous row sits one row size before the first node: higher y for
						// vertical tables, lower x for horizontal ones.
						startPos = (m_allignement == Allignement.Vertical) ? startPos + tableViewDelegate.heightOrWidthForRow( this, prevCellSection, prevCellRow ) : startPos - tableViewDelegate.heightOrWidthForRow( this, prevCellSection, prevCellRow );
						
						var newCell = tableViewDelegate.createCell( this, prevCellSection, prevCellRow );
						newCell.transform.parent = contentNodeTr;
						newCell.transform.localPosition = posToPositionForCell( startPos );
						newCell.transform.localScale = Vector3.one;
						
						newCell.prepareForInit();
						m_lastDequedCellMappingNode.position = startPos;
					}
				}
			}
		}

// Sorting keeps the first/last lookups valid. The content size is then recomputed from the last
// mapped node, or set to zero when none is mapped.
forceSorting:
		if( atLeastOneCellWasRemoved ) {
			this.sortDequedMappingContainer();
		}

		var lastNode = this.lastVisibileMappedCellNode;
		if( null != lastNode ) { 
			m_contentSize = Mathf.Abs( lastNode.position ) + tableViewDelegate.heightOrWidthForRow( this,lastNode.section, lastNode.row );
		} else {
			m_contentSize = 0.0f;
		}
		
		return atLeastOneCellWasRemoved;
	}

	bool m_needsReloadData;
	bool m_needsReloadDataIfMust;
	bool m_needsReloadDataInverted;
	/// <summary>
	/// Keeps the first mapped node with its old section and row, destroys every other cell object
	/// at once, and restores the content size from the kept node. It then streams forward with
	/// culling off, passing the kept node only on the first step, and afterwards restores the real
	/// swipe direction.
	/// </summary>
	void __reloadData( bool forced = false ) {
		if( !m_needsReloadData && !forced ) {
			return;
		}

		m_needsReloadDataIfMust = false;
		m_needsReloadData = false;
		m_needsReloadDataInverted = false;
		m_tableViewDidStartScroll = false;
		if( null != m_tableViewDelegate ) {

			var lastVisibleNode = this.firstVisibileMappedCellNode;
			if( null != lastVisibleNode) {

				// destroy immediatly deqeued cells
				foreach( var node in m_dequedCellMappingContainer ) {
					if( node != lastVisibleNode ) {
						GameObject.DestroyImmediate( node.cell.gameObject );
					}
				}
				// The kept node goes back into both lists after they are cleared, so it is recycled
				// like any other and its row is not created a second time.
				m_dequedCellMappingContainer.Clear();
				m_dequedCellMappingContainer.Add( lastVisibleNode );

				foreach( var node in m_cellMappingContainer ) {
					if( null != node.cell && node != lastVisibleNode ) {
						GameObject.DestroyImmediate( node.cell.gameObject );
					}
				}
				m_cellMappingContainer.Clear();
				m_cellMappingContainer.Add( lastVisibleNode );

				// preserve content prevision
				if( null != lastVisibleNode ) {
					m_contentSize = Mathf.Abs( lastVisibleNode.position ) + tableViewDelegate.heightOrWidthForRow( this, lastVisibleNode.section, lastVisibleNode.row );
				}
			}

			var previousSwipeDirection = m_swipeDirection;
			m_swipeDirection = 1;	// setting swipe direction forward
			for( var i = 0; i < kIterationsNum; ++i ) {
				if( !updateSectionsAndCells( lastVisibleNode, false ) ) {
					break;
				}
				lastVisibleNode = null;	// null this to only be used first time for setup
			}
			m_swipeDirection = previousSwipeDirection;

			this.updateContentPosition();
		}
	}

	/// <summary>
	/// Appends rows without discarding cells, streaming forward with the swipe direction saved and
	/// restored.
	/// </summary>
	void __reloadDataIfMust() {
		if( !m_needsReloadDataIfMust ) {
			return;
		}

		m_needsReloadDataIfMust = false;
		m_needsReloadData = false;
		m_needsReloadDataInverted = false;
		if( m_dequedCellMappingContainer.Count == 0 || this.imOnLastVisibleNode() != null ) {
			var previousSwipeDirection = m_swipeDirection;
			m_swipeDirection = 1;	// setting swipe direction forward
			for( var i = 0; i < kIterationsNum; ++i ) {
				if( !updateSectionsAndCells( null, false ) ) {
					break;
				}
			}
			m_swipeDirection = previousSwipeDirection;
			
			this.updateContentPosition();
		}
	}

	/// <summary>
	/// Sums row sizes up to and including initialPath's row, or the last row when the path is null
	/// or not found. It scrolls there, creates that row's cell, then streams backward. If cells are
	/// already mapped or there are no rows, it calls reloadData instead, which update runs right
	/// after this call.
	/// </summary>
	void __reloadDataInverted( bool forced ) {

		if( !m_needsReloadDataInverted && !forced ) {
			return;
		}

		m_tableViewDidStartScroll = false;
		m_needsReloadDataIfMust = false;
		m_needsReloadData = false;
		m_needsReloadDataInverted = false;

		var sectionNum = m_initialPath != null ? m_initialPath[0] : -1;
		var rowNum = m_initialPath != null ? m_initialPath[1] : -1;

		var section = -1;
		var row = -1;
		var contentSize = 0.0f;
		var numberOfSections = m_tableViewDelegate.numberOfSections( this );
		m_initialPath = null;
		for( var j = 0; j < numberOfSections; ++j ) {
			var numberOfRows = m_tableViewDelegate.numberOfRowsInSection( this, j );
			for( var i = 0; i < numberOfRows; ++i ) {
				contentSize += m_tableViewDelegate.heightOrWidthForRow( this, j, i );
				section = j;
				row = i;

				if( section == sectionNum && row == rowNum ) {
					goto end;
				}
			}
		} 
		end:

		var lastNode = this.lastVisibileMappedCellNode;
		if( null != lastNode || section < 0 || row < 0 ) {
			this.reloadData();
			return;
		}
		
		// Scrolls so the target row sits at the top. For example, rows of height 100 up to and
		// including the target give contentSize 500 and an offset of 400 (-400 horizontally, where
		// offsets run negative).
		m_contentOffset = ( m_allignement == Allignement.Vertical ) ? contentSize - tableViewDelegate.heightOrWidthForRow( this, section, row ) : -contentSize + tableViewDelegate.heightOrWidthForRow( this, section, row );
		m_contentSize = contentSize;

		if( contentSize > 0.0f ) {
			// Places the target cell at the top of the view, matching the offset set above.
			var startPos = ( m_allignement == Allignement.Vertical ) ? -contentSize + tableViewDelegate.heightOrWidthForRow( this, section, row ) : contentSize - tableViewDelegate.heightOrWidthForRow( this, section, row );
			var newCell = tableViewDelegate.createCell( this, section, row );
			newCell.transform.parent = contentNodeTr;
			newCell.transform.localPosition = posToPositionForCell( startPos );
			newCell.transform.localScale = Vector3.one;
			
			newCell.prepareForInit();
			m_lastDequedCellMappingNode.position = startPos;
		
			var previousSwipeDirection = m_swipeDirection;
			m_swipeDirection = -1;	// setting swipe direction backward
			for( var i = 0; i < kIterationsNum; ++i ) {
				if( !updateSectionsAndCells( null, false ) ) {
					break;
				}
			}
			m_swipeDirection = previousSwipeDirection;
		
			this.updateContentPosition();
		}
	}

	/// <summary>
	/// Runs pending reloads in order (inverted, full, append-only), so an inverted fallback to
	/// reloadData takes effect in the same frame. When not dragging, it streams with culling on the
	/// first step only, then runs bounce, then inertia, then the no-bounce clamps. While dragging,
	/// the bounce direction is cleared.
	/// </summary>
	protected override void update() {
		base.update();

		__reloadDataInverted( false );
		__reloadData();
		__reloadDataIfMust();
		
		if( !m_swipeStarted ) {

			if( m_cellMappingContainer.Count == 0 ) {
				return;
			}

			// VISIBILE ZONE
			for( var i = 0; i < kIterationsNum; ++i ) {
				if( !updateSectionsAndCells(null, i == 0) ) {
					break;
				}
			}

			animateBouncingVertical();
			animateBouncingHorizontal();
			animateSwipeDeceleration();


			if( lockVerticalBounce() || lockHorizontalBounce() ) {
				updateContentPosition();
			}
		} else {
			m_bounceDirection = 0;
		}
	}


	/// <summary>
	/// Moves by 2 × force² × direction × remaining time × deltaTime × 100, so speed falls linearly
	/// to zero. Example: force 0.1 starts at 2 × 0.01 × 0.75 × 100 = 1.5 units per second. Does
	/// nothing during a bounce.
	/// </summary>
	void animateSwipeDeceleration() {

		if( m_bounceDirection == 0 && m_swipeDirection != 0 && m_swipeDeceleration > 0.0f ) {
			m_contentOffset += 2 * ( m_swipeForce * m_swipeForce ) * m_swipeDirection * m_swipeDeceleration * TimeManager.deltaTime * this.pixelsPerUnit;
			m_swipeDeceleration -= TimeManager.deltaTime;
			this.updateContentPosition();
		}
	}

	/// <summary>
	/// With bouncing off, clamps a vertical offset between the minimum and size minus view size,
	/// and stops inertia. Returns true so the caller refreshes the position.
	/// </summary>
	bool lockVerticalBounce() {
		if( !m_bouncingEnabled && m_allignement == Allignement.Vertical ) {

			if( m_contentOffset < m_contentOffsetMin ) {
				m_contentOffset = m_contentOffsetMin;
				m_swipeDeceleration = 0.0f;
			} else if( m_contentOffset > Mathf.Max( m_contentOffsetMin, m_contentSize - m_tableViewVisibileSize ) ) {
				// Content shorter than the view is held at the minimum, as the bounce does.
				m_contentOffset = Mathf.Max( m_contentOffsetMin, m_contentSize - m_tableViewVisibileSize );
				m_swipeDeceleration = 0.0f;
			}

			m_bounceDirection = 0;
			return true;
		}
		return false;
	}

	/// <summary>
	/// With bouncing off on a horizontal table, this only cancels bouncing; the offset is not
	/// clamped here.
	/// </summary>
	bool lockHorizontalBounce() {
		if( !m_bouncingEnabled && m_allignement == Allignement.Horizontal ) {
			
			m_bounceDirection = 0;
			return true;
		}
		return false;
	}

	/// <summary>
	/// When idle, a bounce starts in three cases: the offset is before the minimum; it is past the
	/// minimum while content is shorter than the view; or size minus offset is below the view size.
	/// Starting one clears the swipe direction, which stops inertia. The speed factor then decays
	/// from 1 to about 0.25, and the offset snaps to its target once it crosses it. Example: offset
	/// -300, minimum 0 give force 300: 600 per second at first, never much below 150.
	/// </summary>
	void animateBouncingVertical() {

		if( m_allignement != Allignement.Vertical ) {
			return;
		}

		if( m_bouncingEnabled ) {

			// VERTICAL
			if( m_bounceDirection == 0 ) {

				if( m_contentOffset < m_contentOffsetMin ) {
					m_bounceDirection = 1;
					m_bounceDeceleration = 1.0f;
					m_swipeDirection = 0;
					// A positive minimum uses the gap to it; otherwise the distance to zero is
					// used.
					m_bounceForce = m_contentOffsetMin > 0.0f ? Mathf.Abs( m_contentOffsetMin - m_contentOffset ) : Mathf.Abs( m_contentOffset );

				} else if( m_contentOffset > m_contentOffsetMin && m_contentSize <= m_tableViewVisibileSize ) {
					m_bounceDirection = -1;
					m_bounceDeceleration = 1.0f;
					m_swipeDirection = 0;
					m_bounceForce = Mathf.Abs( m_contentOffsetMin - m_contentOffset );
				
				} else if( m_contentSize - m_contentOffset < m_tableViewVisibileSize ) {
					m_bounceDirection = -1;
					m_bounceDeceleration = 1.0f;
					m_swipeDirection = 0;
					m_bounceForce = Mathf.Abs( m_contentSize - m_contentOffset - m_tableViewVisibileSize );
				}
			} 
			else {

				m_contentOffset += 2 * m_bounceForce * m_bounceDirection * m_bounceDeceleration * TimeManager.deltaTime;
				if( 1 == m_bounceDirection && m_contentOffset > m_contentOffsetMin ) {
					m_contentOffset = m_contentOffsetMin;
					m_bounceDirection = 0;

				} else if( -1 == m_bounceDirection ) {
					var sizeBasedBounceOffset = ( m_contentSize <= m_tableViewVisibileSize ) ? m_contentOffsetMin : m_contentSize - m_tableViewVisibileSize;
					if( m_contentOffset < sizeBasedBounceOffset ) {
						m_contentOffset = sizeBasedBounceOffset;
						m_bounceDirection = 0;
					}
				}
				
				this.updateContentPosition();
				if( m_bounceDeceleration > 0.25f ) {
					m_bounceDeceleration -= TimeManager.deltaTime;
				}
			}
		}
			
		// Sends tableViewDidEndScroll once after a scroll has started, when swipe and bounce
		// directions are both zero.
		if( m_tableViewDidStartScroll && 0 == m_swipeDirection && 0 == m_bounceDirection ) {
			m_tableViewDidStartScroll = false;
			if( null != m_tableViewScrollDelegate ) {
				m_tableViewScrollDelegate.tableViewDidEndScroll( this );
			}
		}
	}

	/// <summary>
	/// Mirror of the vertical bounce for negative horizontal offsets. The far limit is minus (size
	/// minus view size); example: size 5000 and view 1500 give -3500.
	/// </summary>
	void animateBouncingHorizontal() {
		
		if( m_allignement != Allignement.Horizontal ) {
			return;
		}

		if( m_bouncingEnabled ) {
			
			// HORIZONTAL
			if( m_bounceDirection == 0 ) {
				
				if( m_contentOffset > m_contentOffsetMin ) {
					m_bounceDirection = -1;
					m_bounceDeceleration = 1.0f;
					m_swipeDirection = 0;
					m_bounceForce = Mathf.Abs( m_contentOffset );
					
				} else if( m_contentOffset < m_contentOffsetMin && m_contentSize <= m_tableViewVisibileSize ) {
					m_bounceDirection = 1;
					m_bounceDeceleration = 1.0f;
					m_swipeDirection = 0;
					m_bounceForce = Mathf.Abs( m_contentOffsetMin - m_contentOffset );
					
				} else if( m_contentSize + m_contentOffset < m_tableViewVisibileSize ) {
					m_bounceDirection = 1;
					m_bounceDeceleration = 1.0f;
					m_swipeDirection = 0;
					m_bounceForce = Mathf.Abs( m_contentSize + m_contentOffset - m_tableViewVisibileSize );
				}
			} 
			else {
				
				m_contentOffset += 2 * m_bounceForce * m_bounceDirection * m_bounceDeceleration * TimeManager.deltaTime;
				if( -1 == m_bounceDirection && m_contentOffset < m_contentOffsetMin ) {
					m_contentOffset = m_contentOffsetMin;
					m_bounceDirection = 0;
					
				} else if( 1 == m_bounceDirection ) {
					var sizeBasedBounceOffset = ( m_contentSize <= m_tableViewVisibileSize ) ? m_contentOffsetMin : -( m_contentSize - m_tableViewVisibileSize );
					if( m_contentOffset > sizeBasedBounceOffset ) {
						m_contentOffset = sizeBasedBounceOffset;
						m_bounceDirection = 0;
					}
				}
				
				this.updateContentPosition();
				if( m_bounceDeceleration > 0.25f ) {
					m_bounceDeceleration -= TimeManager.deltaTime;
				}
			}
		}
		
		if( m_tableViewDidStartScroll && 0 == m_swipeDirection && 0 == m_bounceDirection ) {
			m_tableViewDidStartScroll = false;
			if( null != m_tableViewScrollDelegate ) {
				m_tableViewScrollDelegate.tableViewDidEndScroll( this );
			}
		}
	}


	/// <summary>
	/// Used until a delegate is assigned. It reports no sections, so streaming returns before
	/// createCell is ever called.
	/// </summary>
	class DefaultTableViewDelegate : ITableViewDelegate {

		public int numberOfSections( UITableView tableView ) {
			return 0;
		}

		public int numberOfRowsInSection( UITableView tableView, int section ) {
			return 0;
		}
		
		public float heightOrWidthForRow( UITableView tableView, int section, int row ) {
			return 0.0f;
		}
		
		public  UITableViewCell createCell( UITableView tableView, int section, int row ) {
			return null;
		}
	}
	#endregion [InteralFunctionality]
}
