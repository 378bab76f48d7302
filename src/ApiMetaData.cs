using UnityEngine;

/// <summary>
/// Api MetaData.
/// This calass implements all api calls requered to fetch server-side defined data characteristics (metadata)
/// </summary>
public class ApiMetaData : Api {

	/// <summary>
	/// Response data.
	/// Holds all gathered data from MetaData api calls
	/// </summary>
	public class ResponseData: Api.ResponseData__ {
		
		/// <summary>
		/// Each decoded value has a matching raw string field; both stay null until the
		/// corresponding request succeeds.
		/// </summary>
		public GlobalSettingsMeta globalSettings = null;
		public string globalSettingsStr = null;
		
		public BrickMeta[] bricksMeta = null;
		public string bricksMetaStr = null;

		public BallMeta[] ballsMeta = null;
		public string ballsMetaStr = null;

		public SkillMeta[] skillsMeta = null;
		public string skillsMetaStr = null;
		
		public PowerupMeta[] powerupsMeta = null;
		public string powerupsMetaStr = null;

		public PaddleMeta[] paddlesMeta = null;
		public string paddlesMetaStr = null;
		
		public ChapterMeta[] chaptersMeta = null;
		public string chaptersMetaStr = null;
		
		public LevelMeta[] levelsMeta = null;
		public string levelsMetaStr = null;

		public LevelMeta defaultBaseLevelMeta = null;
		public string defaultBaseLevelMetaStr = null;

		/// <summary>
		/// Walks the global settings meta.
		/// </summary>
		/// <param name="request">Holding HTTP responce data</param>
		internal void setGlobalSettings( URLRequest request ) {

			// Both the decoded object and the raw response text are stored, so the raw text stays
			// available next to the decoded result.
			this.globalSettings = MetaDataDecoder.decodeGlobalSettingsMeta( request.responseJson );
			this.globalSettingsStr = request.responseText;
		}


		/// <summary>
		/// Walks the bricks meta.
		/// </summary>
		/// <param name="request">Holding HTTP responce data</param>
		internal void setBricksMeta( URLRequest request ) {
			this.bricksMeta = MetaDataDecoder.decodeBricksMeta( request.responseJson );
			this.bricksMetaStr = request.responseText;
		}


		/// <summary>
		/// Walks the balls meta.
		/// </summary>
		/// <param name="request">Holding HTTP responce data</param>
		internal void setBallsMeta( URLRequest request ) {
			this.ballsMeta = MetaDataDecoder.decodeBallsMeta( request.responseJson );
			this.ballsMetaStr = request.responseText;
		}


		/// <summary>
		/// Walks the skills meta.
		/// </summary>
		/// <param name="request">Holding HTTP responce data</param>
		internal void setSkillsMeta( URLRequest request ) {
			this.skillsMeta = MetaDataDecoder.decodeSkillsMeta( request.responseJson );
			this.skillsMetaStr = request.responseText;
		}


		/// <summary>
		/// Walks the powerups meta.
		/// </summary>
		/// <param name="request">Holding HTTP responce data</param>
		internal void setPowerupsMeta( URLRequest request ) {
			this.powerupsMeta = MetaDataDecoder.decodePowerupsMeta( request.responseJson );
			this.powerupsMetaStr = request.responseText;
		}


		/// <summary>
		/// Walks the paddles meta.
		/// </summary>
		/// <param name="request">Holding HTTP responce data</param>
		internal void setPaddlesMeta( URLRequest request ) {
			this.paddlesMeta = MetaDataDecoder.decodePaddlesMeta( request.responseJson );
			this.paddlesMetaStr = request.responseText;
		}


		/// <summary>
		/// Walks the chapters meta.
		/// </summary>
		/// <param name="request">Holding HTTP responce data</param>
		internal void setChaptersMeta( URLRequest request ) {
			this.chaptersMeta = MetaDataDecoder.decodeChaptersMeta( request.responseJson );
			this.chaptersMetaStr = request.responseText;
		}


		/// <summary>
		/// Walks the levels meta.
		/// </summary>
		/// <param name="request">Holding HTTP responce data</param>
		internal void setLevelsMeta( URLRequest request ) {
			this.levelsMeta = MetaDataDecoder.decodeLevelsMeta( request.responseJson );
			this.levelsMetaStr = request.responseText;
		}


		/// <summary>
		/// Walks the default base level meta.
		/// </summary>
		/// <param name="request">Holding HTTP responce data</param>
		internal void setDefaultBaseLevelMeta( URLRequest request ) {
			this.defaultBaseLevelMeta = MetaDataDecoder.decodeDefaultBaseLevelMeta( request.responseJson );
			this.defaultBaseLevelMetaStr = request.responseText;
		}
	}


	[SerializeField]
	string m_globalSettingsMetaApi = "setting/general";

	[SerializeField]
	string m_bricksMetaApi = "rows/bricks?style=simple&length=-1&order[0][dir]=asc";

	[SerializeField]
	string m_ballsMetaApi = "rows/balls?style=simple&length=-1&order[0][dir]=asc";

	[SerializeField]
	string m_skillsMetaApi = "rows/skills?style=simple&length=-1&order[0][dir]=asc";

	[SerializeField]
	string m_powerupsMetaApi = "rows/powerups?style=simple&length=-1&order[0][dir]=asc";

	[SerializeField]
	string m_paddlesMetaApi = "rows/paddles?style=simple&length=-1&order[0][dir]=asc";

	[SerializeField]
	string m_chaptersMetaApi = "rows/chapters?style=simple&length=-1&order[0][dir]=asc";

	[SerializeField]
	string m_levelsMetaApi = "rows/levels?style=simple&length=-1&order[0][dir]=asc";

	/// <summary>
	/// This entry returns a single level object rather than a list, which is why it is decoded
	/// separately from the levels rows.
	/// </summary>
	[SerializeField]
	string m_defaultBaseLevelMetaApi = "setting/def_level";

	/// <summary>
	/// Requests the metadata.
	/// </summary>
	/// <param name="responseHandler">Response handler.</param>
	public void requestMetaData( RESPONSE_HANDLER<ResponseData> responseHandler ) {

		// Nine matches the number of apiRequest calls below; adding or removing a request without
		// changing this count makes the handler fire too early or never.
		RequestConcurrentContext context = new RequestConcurrentContext( 9, responseHandler );

		// Request Global Settings Meta:
		this.apiRequest( this.m_globalSettingsMetaApi ).start( delegate( URLRequest settings_request, Error settings_error ) {
			settings_request.debugPrint();
			// Decoding is deferred to the context so that an error skips the setter and still
			// counts toward completion.
			context.decode( settings_error, delegate( ResponseData responseData ) {
							responseData.setGlobalSettings( settings_request );
						});
		});

		// Request Bricks Meta:
		this.apiRequest( this.m_bricksMetaApi ).start( delegate( URLRequest bricks_request, Error bricks_error ) {
			bricks_request.debugPrint();
			context.decode( bricks_error, delegate( ResponseData responseData ) {
							responseData.setBricksMeta( bricks_request );
						});
		});		
	
		// Request Balls Meta:
		this.apiRequest( this.m_ballsMetaApi ).start( delegate( URLRequest balls_request, Error balls_error ) {
			balls_request.debugPrint();
			context.decode( balls_error, delegate( ResponseData responseData ) {
							responseData.setBallsMeta( balls_request );
						});
		});		
		
		// Request Skills Meta:
		this.apiRequest( this.m_skillsMetaApi ).start( delegate( URLRequest skills_request, Error skills_error ) {
			skills_request.debugPrint();
			context.decode( skills_error, delegate( ResponseData responseData ) {
							responseData.setSkillsMeta( skills_request );
						});
		});	
		
		// Request Powerups Meta:
		this.apiRequest( this.m_powerupsMetaApi ).start( delegate( URLRequest powerups_request, Error powerups_error ) {
			powerups_request.debugPrint();
			context.decode( powerups_error, delegate( ResponseData responseData ) {
							responseData.setPowerupsMeta( powerups_request );
						});
		});		
		
		// Request Paddles Meta:
		this.apiRequest( this.m_paddlesMetaApi ).start( delegate( URLRequest paddles_request, Error paddles_error ) {
			paddles_request.debugPrint();
			context.decode( paddles_error, delegate( ResponseData responseData ) {
							responseData.setPaddlesMeta( paddles_request );
						});
		});		
		
		// Request Chapters Meta:
		this.apiRequest( this.m_chaptersMetaApi ).start( delegate( URLRequest chapters_request, Error chapters_error ) {
			chapters_request.debugPrint();
			context.decode( chapters_error, delegate( ResponseData responseData ) {
							responseData.setChaptersMeta( chapters_request );
						});
		});		
		
		// Request Levels Meta:
		this.apiRequest( this.m_levelsMetaApi ).start( delegate( URLRequest levels_request, Error levels_error ) {
			levels_request.debugPrint();
			context.decode( levels_error, delegate( ResponseData responseData ) {
							responseData.setLevelsMeta( levels_request );
						});
		});	

		// Request Default Base Level Meta:
		this.apiRequest( this.m_defaultBaseLevelMetaApi ).start( delegate( URLRequest default_base_request, Error default_base_error ) {
			default_base_request.debugPrint();
			context.decode( default_base_error, delegate( ResponseData responseData ) {
							responseData.setDefaultBaseLevelMeta( default_base_request );
						});
		});
	}


	/// <summary>
	/// Request concurrent context.
	/// A service class that responds to concurent meta data API calls aggregation
	/// handling all HTTP requests response data streams
	/// </summary>
	private class RequestConcurrentContext {
			
		/// <summary>
		/// One ResponseData is shared by all nine callbacks, so each setter writes only its own
		/// pair of fields.
		/// </summary>
		private ResponseData _responseData;
		private RESPONSE_HANDLER<ResponseData> _responseHandler = null;
		// number of pending operations yet to respond:
		private int _opCount;


		/// <summary>
		/// Initializes a new instance of the <see cref="ApiMetaData+RequestConcurrentContext"/> class.
		/// </summary>
		/// <param name="opCount">Total number of API operations expected to complete before calling back</param>
		/// <param name="responseHandler">Response handler.</param>
		public RequestConcurrentContext( int opCount, RESPONSE_HANDLER<ResponseData> responseHandler ) {
			this._responseData = new ResponseData();
			this._opCount = opCount;
			this._responseHandler = responseHandler;
		}


		/// <summary>
		/// Describes the decoding procedure
		/// </summary>
		public delegate void DECODE_BLOCK( ResponseData responseData );


		/// <summary>
		/// Decode the specified error and decodeBlock.
		/// </summary>
		/// <param name="error">Error.</param>
		/// <param name="decodeBlock">Decode block.</param>
		public void decode( Error error, DECODE_BLOCK decodeBlock ) {
			if (error != null) {
				// Only one error is kept: a later failure overwrites an earlier one, and the
				// fields of a failed call stay null.
				this._responseData.error = error;
			}
			else if (decodeBlock != null) {
				decodeBlock( this._responseData );
			}
			// Every response counts down, failed or not, so the handler fires once all nine have
			// answered even if some of them failed.
			this._opCount--;
			// The handler runs when the count reaches zero; a tenth response would drive the count
			// below zero and call the handler again.
			if (this._opCount <= 0 && this._responseHandler != null) {
				this._responseHandler( this._responseData );
			}
		}
		
	}
}
